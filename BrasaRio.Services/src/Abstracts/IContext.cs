/*
 * Exposes the current session to the rest of the program: the user and their rights, the
 * connection and server in use, password and share rules, allowed features, restrictions and
 * logging. Every member is read-only except SelectedObjectDescriptors, and only the two
 * folder-visibility checks are asynchronous.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Preferences;
using BrasaRio.WebDavClient.Models;
using BrasaRio.WebDavClient.Models.Options;

namespace BrasaRio.Services.Abstracts
{
    public interface IContext
    {
        string UserName { get; }

        string RealUserName { get; }

        string PasswordRegexWarning { get; }

        string PasswordRegex { get; }

        string ConnectionName { get; }

        string Email { get; }

        bool IsAdmin { get; }

        string ServerName { get; }

        bool IsConnected { get; }

        bool IsBatchAllowed { get; }

        bool IsConnectionSecure { get; }

        LoggingType LoggingType { get; }

        CleanOnUploadSetting CleanOnUploadSetting { get; }

        Features AllowedFeatures { get; }

        List<Restriction> Restrictions { get; }

        bool IsReadOnly { get; }

        Task<bool> ShowAdminFolders();

        Task<bool> ShowEveryFolder();

        /// <summary>
        /// The only settable member, so a caller can replace the selection that every holder of
        /// this context then reads.
        /// </summary>
        List<ObjectDescriptor> SelectedObjectDescriptors { get; set; }

        bool IsShareRequirePassword { get; }

        string SharePasswordRegex { get; }

        string SharePasswordDescription { get; }

        int ShareExpireMax { get; }
    }
}

/*
 * Gives the services one view of the current session. Nearly every property forwards to the WebDav
 * helper, so each read returns whatever that helper holds at that moment.
 * SelectedObjectDescriptors is the only state kept in this class, and callers set it. The two
 * folder methods combine the helper's admin flag with the user's UI preferences, loading those
 * preferences only for admins.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Concrete.Internal;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Preferences;
using BrasaRio.WebDavClient.Models;
using BrasaRio.WebDavClient.Models.Options;

namespace BrasaRio.Services.Concrete
{
    public class Context : IContext
    {
        private readonly WebDavHelper webDavHelper;
        private readonly UiPreferencesHelper uiPreferencesHelper;

        public string UserName => webDavHelper.UserName;
        public string PasswordRegexWarning => webDavHelper.PasswordRegexWarning;
        public string PasswordRegex => webDavHelper.PasswordRegex;
        public string RealUserName => webDavHelper.RealUserName;
        public string ConnectionName => webDavHelper.ConnectionName;
        public string Email => webDavHelper.Email;
        public bool IsAdmin => webDavHelper.IsAdmin;
        public bool IsBatchAllowed => webDavHelper.IsBatchAllowed;
        public string ServerName => webDavHelper.ServerName;
        public bool IsConnectionSecure => webDavHelper.IsConnectionSecure;
        public LoggingType LoggingType => webDavHelper.LoggingType;
        public bool IsConnected => webDavHelper.IsConnected;
        /// <summary>
        /// The only settable member; its value is stored here rather than read from the WebDav
        /// helper.
        /// </summary>
        public List<ObjectDescriptor> SelectedObjectDescriptors { get; set; }
        public CleanOnUploadSetting CleanOnUploadSetting => webDavHelper.CleanOnUploadSetting;
        public Features AllowedFeatures => webDavHelper.AllowedFeatures;
        public List<Restriction> Restrictions => webDavHelper.Restrictions;
        public bool IsReadOnly => webDavHelper.IsReadOnly;
        public int ShareExpireMax => webDavHelper.ShareExpireMax;
        public bool IsShareRequirePassword => webDavHelper.IsShareRequirePassword;
        public string SharePasswordRegex => webDavHelper.SharePasswordRegex;
        public string SharePasswordDescription => webDavHelper.SharePasswordDescription;

        public Context(WebDavHelper webDavHelper, UiPreferencesHelper uiPreferencesHelper)
        {
            this.webDavHelper = webDavHelper;
            this.uiPreferencesHelper = uiPreferencesHelper;
        }

        /// <summary>
        /// Non-admins get false without any preferences being loaded. Admins get their ShowAdmin
        /// choice, read through a fresh Load call each time.
        /// </summary>
        public async Task<bool> ShowAdminFolders()
        {
            bool result = webDavHelper.IsAdmin;
            if (result)
            {
                result = (await uiPreferencesHelper.Load()).ShownFolders.ShowAdmin;
            }

            return result;
        }

        /// <summary>
        /// Uses the same admin gate as ShowAdminFolders, but returns the ShowEvery preference for
        /// admins.
        /// </summary>
        public async Task<bool> ShowEveryFolder()
        {
            bool result = webDavHelper.IsAdmin;
            if (result)
            {
                result = (await uiPreferencesHelper.Load()).ShownFolders.ShowEvery;
            }

            return result;
        }
    }
}

/*
 * Saves, reads and deletes one password per target. SetCredentials writes the protected user name
 * and password, GetCredential decrypts the file and returns only the password, and
 * RemoveCredentials deletes the file. All three use the path CredentialPath builds from the
 * target.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using BrasaRio.Services.Abstracts;

namespace BrasaRio.Services.Concrete.Internal
{
    /// <summary>
    /// Keeps one file per target in the application data folder, holding the user name and the
    /// password protected for the current user (DPAPI on Windows, Mono's user key store
    /// elsewhere).
    /// </summary>
    public class CredentialHelper : ICredentialHelper
    {
        private readonly IFileSystemHelper fileHelper;

        public CredentialHelper(IFileSystemHelper fileHelper)
        {
            this.fileHelper = fileHelper;
        }

        public string GetCredential(string target)
        {
            var path = CredentialPath(target);
            if (!File.Exists(path))
            {
                return null;
            }

            try
            {
                var text = Encoding.UTF8.GetString(ProtectedData.Unprotect(File.ReadAllBytes(path), null, DataProtectionScope.CurrentUser));
                // Returns the text after the first newline. Newlines are stripped from the user
                // name, so this is the whole password even if it holds newlines: "ann\np\nq" gives
                // "p\nq".
                return text.Substring(text.IndexOf('\n') + 1);
            }
            catch (CryptographicException)
            {
                // Data that cannot be unprotected, such as a file written by another user, reads
                // as no credential.
                return null;
            }
        }

        public bool SetCredentials(string target, string username, string password)
        {
            try
            {
                fileHelper.CreateApplicationDataFolder();
                // A null user name becomes empty, and a null password adds nothing after the
                // newline.
                var data = Encoding.UTF8.GetBytes((username ?? string.Empty).Replace("\n", string.Empty) + "\n" + password);
                File.WriteAllBytes(CredentialPath(target), ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser));
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is CryptographicException)
            {
                return false;
            }
        }

        public bool RemoveCredentials(string target)
        {
            var path = CredentialPath(target);
            if (!File.Exists(path))
            {
                return false;
            }

            File.Delete(path);
            return true;
        }

        private string CredentialPath(string target)
        {
            // The target is used as the file name unchanged.
            return Path.Combine(fileHelper.ApplicationDataFolder, target + ".credential");
        }
    }
}

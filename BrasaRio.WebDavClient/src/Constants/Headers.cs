/*
 * Header names used when building requests and reading responses. HTTP compares header names
 * case-insensitively, so the mixed casing in several of these strings does not affect matching.
 */
namespace BrasaRio.WebDavClient.Constants
{
    /// <summary>
    /// HTTP header names. The server's own headers carry the x-brasario- prefix.
    /// </summary>
    internal static class Headers
    {
        /// <summary>
        /// Server, Destination and Overwrite are standard HTTP and WebDAV header names, not
        /// server-specific ones.
        /// </summary>
        internal const string Server = "Server";
        internal const string UserCapabilities = "x-brasario-userCapabilities";
        internal const string CleanOnUpload = "x-brasario-cleanOnUpload";
        internal const string UserIsAdmin = "x-brasario-userIsAdmin";
        internal const string SuppressResourceFork = "x-brasario-suppress-resourcefork";
        internal const string LevelsOfUser = "x-brasario-levelsOfUser";
        internal const string PasswordRegex = "x-brasario-passwordRegex";
        internal const string PasswordRegexWarning = "x-brasario-passwordRegexWarning";
        internal const string Restrictions = "x-brasario-restrictions";
        /// <summary>
        /// This is a header name; the Attributes constant with the same C# name is the XML
        /// attribute userName.
        /// </summary>
        internal const string UserName = "x-brasario-username";
        internal const string Authorization = "x-brasario-authorization";
        internal const string Authenticate = "x-brasario-authenticate";
        internal const string Protocol = "x-brasario-protocol";
        internal const string SharingIsAllowed = "x-brasario-sharing-allowed";
        internal const string ShareExpireMax = "x-brasario-share-expire-max";
        internal const string ShareRequirePassword = "x-brasario-share-require-password";
        internal const string SharePasswordRegex = "x-brasario-share-password-regex";
        internal const string SharePasswordDescription = "x-brasario-share-password-description";
        internal const string SuppressPackages = "x-brasario-suppress-packages";
        internal const string Warning = "x-brasario-warning";
        internal const string Message = "x-brasario-message";
        /// <summary>
        /// Lacks the x- prefix that the other server-specific names carry.
        /// </summary>
        internal const string BrasarioMessage = "brasario-message";
        /// <summary>
        /// Mixes an underscore and capitals, unlike the hyphenated names above.
        /// </summary>
        internal const string NewName = "x-brasario-rename_NewName";
        internal const string Destination = "Destination";
        internal const string Overwrite = "Overwrite";
        internal const string BPROPFIND = "BPROPFIND";
    }
}

using System.Collections.Generic;

namespace BrasaRio.WebDavClient.Models.Options
{
    /// <summary>
    /// What the server says about itself and the signed-in user in its OPTIONS response headers.
    /// AuthenticateTotp is read on failure too: true asks for a one-time code.
    /// </summary>
    public class OptionsResult : Result<OptionsErrorCode>
    {
        public bool? AuthenticateTotp { get; set; }
        public string UserName { get; set; }
        public string Server { get; set; }
        public UserCapabilities UserCapabilities { get; set; }
        public List<Restriction> Restrictions { get; set; }
        public bool UserIsAdmin { get; set; }
        public int ProtocolNumber { get; set; }
        public bool SharingAllowed { get; set; }
        public int ShareExpireMax { get; set; }
        public bool IsShareRequirePassword { get; set; }
        public string SharePasswordRegex { get; set; }
        public string SharePasswordDescription { get; set; }
        public CleanOnUploadSetting CleanOnUploadSetting { get; set; }
        public bool SuppressPackages { get; set; }
        public List<ServerMessage> ServerMessages { get; set; }
        public bool IsReadonlyServer { get; set; }
        public string PasswordRegex { get; set; }
        public string PasswordRegexWarning { get; set; }
        public bool AllowBatchOperations { get; set; }
    }
}

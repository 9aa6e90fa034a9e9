namespace BrasaRio.WebDavClient.Models.Administration.Users
{
    /// <summary>
    /// The fields of an account as they are sent to the server. Folder is the home folder to
    /// create.
    /// </summary>
    public class UserInformation
    {
        public string Login { get; set; }
        public string Password { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public string Folder { get; set; }
        public bool Inactive { get; set; }
        public bool TotpEnabled { get; set; }
        public string TotpSecret { get; set; }
        public bool IsNamed { get; set; }
        public bool AllowSharing { get; set; }
        public string Restrictions { get; set; }
        public Level Level { get; set; }
        public Authentication Authentication { get; set; }
    }
}

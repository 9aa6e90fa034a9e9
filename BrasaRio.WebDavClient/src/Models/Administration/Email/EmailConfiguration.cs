namespace BrasaRio.WebDavClient.Models.Administration.Email
{
    /// <summary>
    /// The server's SMTP settings. Name and EmailAddress are the sender; Username and Password
    /// sign in to the SMTP server.
    /// </summary>
    public class EmailConfiguration
    {
        public bool EnableEmailNotifications { get; set; }
        public bool ShowAllRecipientsOfEmailAsCc { get; set; }
        public string SmtpServer { get; set; }
        public int Port { get; set; }
        public EncryptionType Encryption { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string TestEmailAddress { get; set; }
        public string Name { get; set; }
        public string EmailAddress { get; set; }
    }
}

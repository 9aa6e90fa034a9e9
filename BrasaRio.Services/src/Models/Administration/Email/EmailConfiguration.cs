/*
 * Plain settings bag for SMTP mail: server, port, encryption, optional authentication credentials,
 * sender address and name, a recipient-visibility flag and a test address. Nothing is validated
 * here, so a zero Port or null strings pass through unchanged.
 */
namespace BrasaRio.Services.Models.Administration.Email
{
    public class EmailConfiguration
    {
        public bool EnableEmailNotifications { get; set; }
        public string SmtpServer { get; set; }
        public int Port { get; set; }
        public EncryptionType Encryption { get; set; }
        public bool EnableAuthentification { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string EmailAddress { get; set; }
        public string Name { get; set; }
        public bool ShowAllRecipients { get; set; }
        public string TestEmailAddress { get; set; }
    }
}

namespace BrasaRio.WebDavClient.Models
{
    /// <summary>
    /// A share as the server holds it. RawPassword is a new password typed by the user;
    /// SecurePassword is the salted one the server already has.
    /// </summary>
    public class Share
    {
        public string BrasarioId { get; set; }
        public string Title { get; set; }
        public string Path { get; set; }
        public string ExpiryDateString { get; set; }
        public string Recipient { get; set; }
        public string Url { get; set; }
        public string User { get; set; }
        public string Hash { get; set; }
        public bool AddVersions { get; set; }
        public bool AddDocuments { get; set; }
        public bool ShowVersionHistory { get; set; }
        public bool HasPassword { get; set; }
        public string SecurePassword { get; set; }
        public string RawPassword { get; set; }
    }
}

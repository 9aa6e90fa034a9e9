namespace BrasaRio.Services.Models
{
    /// <summary>
    /// Descriptor of changed document
    /// </summary>
    public class ChangedDocumentDescriptor : ObjectDescriptor
    {
        /// <summary>
        /// Gets or sets a value indicating whether document is changed by user and need to be pushed to server or not
        /// </summary>
        public bool IsLocallyChanged { get; set; }
    }
}

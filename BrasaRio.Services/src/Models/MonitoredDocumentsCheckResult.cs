namespace BrasaRio.Services.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// Result of check documents in directory.
    /// </summary>
    public class MonitoredDocumentsCheckResult
    {
        /// <summary>
        /// ChangedFolder is a plain descriptor. The three lists below split the documents by kind
        /// of change, and any of them is null until set.
        /// </summary>
        public ObjectDescriptor ChangedFolder { get; set; }

        /// <summary>
        /// Gets or sets the added documents.
        /// </summary>
        public List<MonitoredDocumentDescriptor> AddedDocuments { get; set; }

        /// <summary>
        /// Gets or sets the renamed documents.
        /// </summary>
        public List<MonitoredDocumentDescriptor> RenamedDocuments { get; set; }

        /// <summary>
        /// Gets or sets the changed documents.
        /// </summary>
        public List<ChangedDocumentDescriptor> ChangedDocuments { get; set; }
    }
}

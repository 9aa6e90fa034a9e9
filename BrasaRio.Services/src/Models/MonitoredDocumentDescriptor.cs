namespace BrasaRio.Services.Models
{
    /// <summary>
    /// Descriptor of monitored document
    /// </summary>
    public class MonitoredDocumentDescriptor : NamedObjectDescriptor
    {
        /// <summary>
        /// Gets or sets a value indicating whether document is removed locally.
        /// </summary>
        public bool IsLocallyRemoved { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether document is added as part of new folder added.
        /// </summary>
        public bool IsFromNewFolder { get; set; }

        /// <summary>
        /// Gets or sets a new folder parent folder descriptir.
        /// This {NamedObjectDescriptor} is descriptor of one of new folder that is parent to this document.
        /// </summary>
        public NamedObjectDescriptor NewFolderParent { get; set; }
    }
}

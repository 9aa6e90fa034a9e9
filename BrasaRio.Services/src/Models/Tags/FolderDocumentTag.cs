namespace BrasaRio.Services.Models.Tags
{
    using Abstracts.Tags;

    /// <summary>
    /// Folder or documnet story tag
    /// </summary>
    public class FolderDocumentTag : BaseTagDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FolderDocumentTag" /> class.
        /// </summary>
        public FolderDocumentTag()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FolderDocumentTag" /> class.
        /// </summary>
        /// <param name="descriptor">The descriptor of column</param>
        public FolderDocumentTag(ITagDescriptor descriptor)
            : base(descriptor)
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether tag is required.
        /// </summary>
        public bool IsRequired { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether tag is inherited.
        /// </summary>
        public bool IsInherited { get; set; }
    }
}

namespace BrasaRio.Services.Models.Tags
{
    using Abstracts.Tags;

    /// <summary>
    /// Descriptor for ImgProps tags (pick list only).
    /// </summary>
    public class FileMetatag : BaseTagDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FileMetatag" /> class.
        /// </summary>
        public FileMetatag()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileMetatag" /> class.
        /// </summary>
        /// <param name="descriptor">The descriptor of column</param>
        public FileMetatag(ITagDescriptor descriptor)
            : base(descriptor)
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether tag is required.
        /// </summary>
        public bool IsRequired { get; set; }
    }
}

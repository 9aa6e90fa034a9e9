namespace BrasaRio.Services.Models.Tags
{
    using Abstracts.Tags;

    /// <summary>
    /// Tag value with known descriptor and value.
    /// </summary>
    public class TagValueDetailed
    {
        /// <summary>
        /// Gets or sets the descriptor of tag
        /// </summary>
        public ITagDescriptor Tag { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether tag is known
        /// </summary>
        public bool IsKnown { get; set; }

        /// <summary>
        /// Gets or sets tag type.
        /// </summary>
        public TagType Type { get; set; }

        /// <summary>
        /// Gets or sets the tag name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the tag value.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Gets or sets the tooltip for tag.
        /// </summary>
        public string Tooltip { get; set; }
    }
}

namespace BrasaRio.Services.Models.Tags
{
    /// <summary>
    /// Model for set and remove tags
    /// </summary>
    public class TagValue
    {
        /// <summary>
        /// Gets or sets id of tag.
        /// For standard tags = tag Namespace
        /// For custom tags = tag Name
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the tag value
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether tag value is inherited
        /// </summary>
        public bool IsInherited { get; set; }
    }
}

namespace BrasaRio.Services.Models.Tags
{
    /// <summary>
    /// A value for a pick list for a tag
    /// </summary>
    public class PickListValue
    {
        /// <summary>
        /// Gets or sets the value
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Gets or sets the title
        /// </summary>
        public object Title { get; set; }

        /// <summary>
        /// Gets or sets the icon string.
        /// </summary>
        public string Icon { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether pick list element is allowed to set
        /// </summary>
        public bool Allow { get; set; }= true;
    }
}

namespace BrasaRio.Services.Models
{
    /// <summary>
    /// Item of quick search.
    /// </summary>
    public class QuickSearchListItem
    {
        /// <summary>
        /// Gets or sets the search text to display.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the scope for search.
        /// </summary>
        public ExtendedObjectDescriptor Scope { get; set; }
    }
}

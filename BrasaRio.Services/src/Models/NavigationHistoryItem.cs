namespace BrasaRio.Services.Models
{
    /// <summary>
    /// An entry can point at a folder through Path or at a search through ViewId and SearchView.
    /// </summary>
    public class NavigationHistoryItem
    {
        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the search view identifier.
        /// </summary>
        public string ViewId { get; set; }

        /// <summary>
        /// Gets or sets the name of current item.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="NavigationHistoryItem"/> is admin.
        /// </summary>
        public bool IsAdmin { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="NavigationHistoryItem"/> is readonly.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// SearchView is a View, which is itself an ObjectDescriptor and so carries its own Path.
        /// </summary>
        public View SearchView { get; set; }

        public bool IsNew { get; set; }
    }
}

namespace BrasaRio.Services.Models
{
    /// <summary>
    /// Its own Id hides ObjectDescriptor.Id. A base-typed reference reads the other value.
    /// </summary>
    public class ViewListItem : ObjectDescriptor
    {
        /// <summary>
        /// Gets or sets the view identifier.
        /// </summary>
        /// <value>
        /// The view identifier.
        /// </value>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the view name.
        /// </summary>
        public string Name { get; set; }
        public ViewType ViewType { get; set; }
    }
}

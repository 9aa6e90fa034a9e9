namespace BrasaRio.Services.Models
{
    using Search;

    /// <summary>
    /// Declares its own Id and Name, hiding ObjectDescriptor.Id. Code typed as ObjectDescriptor
    /// still sees the base Id.
    /// </summary>
    public class View : ObjectDescriptor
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
        public SearchCriteria SearchCriteria { get; set; }
    }
}

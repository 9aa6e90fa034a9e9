namespace BrasaRio.Services.Models
{
    /// <summary>
    /// Object descriptor with name
    /// </summary>
    public class NamedObjectDescriptor : ObjectDescriptor
    {
        /// <summary>
        /// Gets or sets name of document
        /// </summary>
        public string Name { get; set; }
    }
}

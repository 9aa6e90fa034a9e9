namespace BrasaRio.Services.Models
{
    /// <summary>
    /// Named descriptor with list flags. Equality compares by path, not by Name.
    /// </summary>
    public class ObjectListItem : NamedObjectDescriptor
    {
        public bool IsCheckedOut { get; set; }

        /// <summary>
        /// Gets a value indicating whether list item is admin list item.
        /// </summary>
        public bool IsAdminFolder { get; set; }
    }
}

namespace BrasaRio.Services.Models
{
    /// <summary>
    /// Adds an admin-folder flag. Equality still compares by path only.
    /// </summary>
    public class ExtendedObjectDescriptor : ObjectDescriptor
    {
        /// <summary>
        /// Gets a value indicating whether folder is admin folder
        /// </summary>
        public bool IsAdminFolder { get; set; }
    }
}

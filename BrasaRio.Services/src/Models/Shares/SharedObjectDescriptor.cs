namespace BrasaRio.Services.Models.Shares
{
    /// <summary>
    /// Navigation properties of shared object.
    /// </summary>
    public class SharedObjectDescriptor : NamedObjectDescriptor
    {
        /// <summary>
        /// Gets a value indicating whether folder is admin folder
        /// </summary>
        public bool IsAdminFolder { get; set; }
    }
}

namespace BrasaRio.Services.Models
{
    /// <summary>
    /// Object with check out info
    /// </summary>
    public class CheckoutableObject : ObjectDescriptor
    {
        /// <summary>
        /// Gets or sets a value indicating whether object is checked out
        /// </summary>
        public bool IsCheckedOut { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether object is checked out to current user
        /// </summary>
        public bool IsCheckedOutToMe { get; set; }
    }
}

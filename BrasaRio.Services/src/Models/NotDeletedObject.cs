namespace BrasaRio.Services.Models
{
    /// <summary>
    /// Pairs the descriptor that was not deleted with the reason text given for it.
    /// </summary>
    public class NotDeletedObject
    {
        /// <summary>
        /// Gets or sets the not deleted FileDescriptor.
        /// </summary>
        public ObjectDescriptor Object { get; set; }

        /// <summary>
        /// Gets or sets the reason why the objecg not deleted.
        /// </summary>
        public string Reason { get; set; }
    }
}

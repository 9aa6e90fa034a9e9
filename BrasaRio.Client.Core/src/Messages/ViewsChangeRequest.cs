namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Message indicating parameter change request
    /// </summary>
    public class ViewsChangeRequest : BaseTabMessage
    {
        /// <summary>
        /// The Id of the view being changed
        /// </summary>
        public string ViewId { get; set; }
    }
}

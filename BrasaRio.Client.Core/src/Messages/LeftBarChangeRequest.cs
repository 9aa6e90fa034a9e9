using BrasaRio.Client.Core.Models;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Message indicating a left bar change request
    /// </summary>
    public class LeftBarChangeRequest : BaseTabMessage
    {
        /// <summary>
        /// Action
        /// </summary>
        public LeftBarAction Action { get; set; }
    }
}

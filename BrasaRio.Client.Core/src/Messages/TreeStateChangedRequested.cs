using BrasaRio.Client.Core.Models;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Message indicating a tree state change is requested
    /// </summary>
    public class TreeStateChangedRequested : BaseTabMessage
    {
        /// <summary>
        /// The type of collection that was changed
        /// </summary>
        public LeftBarCollection Collection { get; set; }
    }
}

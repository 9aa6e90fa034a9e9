using BrasaRio.Client.Core.Models;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Message indicating navigation in folder is requested
    /// </summary>
    public class NavigateFolderRequested : BaseTabMessage
    {
        /// <summary>
        /// The direction of movement
        /// </summary>
        public Movement Move { get; set; }
    }
}

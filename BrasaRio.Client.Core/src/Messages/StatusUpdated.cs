using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Message sent to left bar regarding error/status update
    /// </summary>
    public class StatusUpdated : IMessage
    {
        /// <summary>
        /// The text to display
        /// </summary>
        public string StatusText { get; set; }
    }
}

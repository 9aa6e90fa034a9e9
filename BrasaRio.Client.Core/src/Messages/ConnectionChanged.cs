using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Message indicating that connection state has changed
    /// </summary>
    public class ConnectionChanged : IMessage
    {
        /// <summary>
        /// Indicates whether is in connected state
        /// </summary>
        public bool IsConnected { get; set; }
    }
}

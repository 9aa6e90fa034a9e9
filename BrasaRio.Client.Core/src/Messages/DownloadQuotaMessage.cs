using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Message sent to Left bar if download quota is reached
    /// </summary>
    public class DownloadQuotaMessage : IMessage
    {
        /// <summary>
        /// The value that represents if download quota is exceeded
        /// </summary>
        public bool IsDownloadQuotaExceeded { get; set; }
    }
}

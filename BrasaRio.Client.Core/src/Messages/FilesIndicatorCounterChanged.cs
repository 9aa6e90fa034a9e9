using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Message indicating Files indicator label should be changed
    /// </summary>
    public class FilesIndicatorCounterChanged : IMessage
    {
        /// <summary>
        /// Number of files in cache
        /// </summary>
        public int NumberOfFiles { get; set; }
    }
}

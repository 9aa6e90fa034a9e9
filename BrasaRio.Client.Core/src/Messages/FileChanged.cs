using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Message indicating that a file has been changed
    /// </summary>
    public class FileChanged : IMessage
    {
        /// <summary>
        /// Changed file's full path
        /// </summary>
        public string Path { get; set; }
    }
}

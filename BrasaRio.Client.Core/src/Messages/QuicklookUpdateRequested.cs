using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Internal, so only this assembly can create or handle it.
    /// </summary>
    internal class QuicklookUpdateRequested : IMessage
    {
        /// <summary>
        /// The item view that will be source for quicklook
        /// </summary>
        public ObjectDescriptor Item { get; set; }

        /// <summary>
        /// The name of file
        /// </summary>
        public string Name{ get; set; }
    }
}

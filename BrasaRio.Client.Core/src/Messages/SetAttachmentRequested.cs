using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Internal, so only this assembly can create it.
    /// </summary>
    internal class SetAttachmentRequested : IMessage
    {
        /// <summary>
        /// The property that defines if preview should be attachment
        /// </summary>
        public bool IsAttachment { get; set; }
    }
}

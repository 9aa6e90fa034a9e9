using BrasaRio.Services.Abstracts;
using System;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Base tab message class
    /// </summary>
    public abstract class BaseTabMessage : IMessage
    {
        /// <summary>
        /// The guid identifier of the destination message recepient
        /// </summary>
        public Guid TabId { get; set; }
    }
}

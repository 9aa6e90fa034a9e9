using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Abstracts;
using System;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Message indicating a connection change request
    /// </summary>
    public class ConnectionChangeRequested : IMessage
    {
        /// <summary>
        /// Action
        /// </summary>
        public ConnectionAction Action { get; set; }

        /// <summary>
        /// Connection Id
        /// </summary>
        public Guid? ConnectionId { get; set; }

        /// <summary>
        /// Connection Name to set
        /// </summary>
        public string ConnectionName { get; set; }
    }
}

using BrasaRio.Services.Abstracts;
using System;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Message sent to left bar regarding error/warning
    /// </summary>
    public class ErrorMessage : IMessage
    {
        /// <summary>
        /// The error that occured
        /// </summary>
        public Exception Exception { get; set; }
    }
}

using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Message indicating a common change request
    /// </summary>
    public class CommonChangeRequest : IMessage
    {
        /// <summary>
        /// The parameterless form leaves Action at the enum's default value.
        /// </summary>
        public CommonChangeRequest()
        {
        }
        public CommonChangeRequest(CommonAction action)
        {
            Action = action;
        }
        /// <summary>
        /// Action
        /// </summary>
        public CommonAction Action { get; set; }
    }
}

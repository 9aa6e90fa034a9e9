using BrasaRio.Services.Abstracts;
using System.Collections.Generic;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Message indicating that tag group list is updated
    /// </summary>
    public class TagGroupListUpdated : IMessage
    {
        /// <summary>
        /// The list of tag groups that were updated
        /// </summary>
        public List<string> Groups { get; set; }
    }
}

using BrasaRio.Services.Models;
using System.Collections.Generic;
using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Message indicating a selection request
    /// </summary>
    public class SelectionChangeRequest : IMessage
    {
        /// <summary>
        /// Objects to select
        /// </summary>
        public List<ObjectDescriptor> ObjectsToSelect { get; set; }
    }
}

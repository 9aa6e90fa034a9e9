using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using System.Collections.Generic;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Request to add a list of Recent Documents to the Recent Documents View
    /// </summary>
    public class AddRecentDocumentsRequest : IMessage
    {
        /// <summary>
        /// The Documents to Add
        /// </summary>
        public List<ObjectDescriptor> DocumentsToAdd { get; set; }
    }
}

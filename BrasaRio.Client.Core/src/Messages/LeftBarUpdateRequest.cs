using System.Collections.Generic;
using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Message indicating a left bar update request
    /// </summary>
    public class LeftBarUpdateRequest : IMessage
    {
        /// <summary>
        /// The parameterless form leaves Collection at its enum default and ChangedObjects null.
        /// </summary>
        public LeftBarUpdateRequest()
        {
        }

        public LeftBarUpdateRequest(LeftBarCollection collection)
        {
            Collection = collection;
        }

        /// <summary>
        /// Collection to update
        /// </summary>
        public LeftBarCollection Collection { get; set; }
        /// <summary>
        /// Properties changed - we only want to update the items from the underlying view (folder) that were changed
        /// i.e. not rebuild
        /// </summary>
        public List<ChangedItem> ChangedObjects { get; set; } 
    }
}

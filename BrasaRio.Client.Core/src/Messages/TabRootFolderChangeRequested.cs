using BrasaRio.Services.Models;
using BrasaRio.Services.Abstracts;
using System.Collections.Generic;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Message indicating a favourites folder was deleted/renamed/moved
    /// </summary>
    public class TabRootFolderChangeRequested : IMessage
    {
        /// <summary>
        /// Folders that were changed
        /// </summary>
        public List<MovedObjectDescriptor> Folders { get; set; }

        /// <summary>
        /// Indicates if folders wree removed
        /// </summary>
        public bool AreRemoved { get; set; }
    }
}

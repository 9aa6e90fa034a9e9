/*
 * Extends the awaiting-add folder item with Files, a list of object descriptors.
 */
using System.Collections.Generic;
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Core.Models
{
    public class AwaitingAddNewFolderItem : AwaitingAddFolderItem
    {
        public List<ObjectDescriptor> Files { get; set; }
    }
}

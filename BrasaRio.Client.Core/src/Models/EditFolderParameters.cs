/*
 * Folders as named descriptors, a create-new flag and a root folder descriptor.
 */
using System.Collections.Generic;
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Core.Models
{
    public class EditFolderParameters
    {
        public List<NamedObjectDescriptor> Folders { get; set; }
        public bool CreateNew { get; set; }

        public ObjectDescriptor RootFolder { get; set; }
    }
}

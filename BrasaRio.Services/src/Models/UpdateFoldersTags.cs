/*
 * Bundles a list of folders with the tag values to set on them.
 */
namespace BrasaRio.Services.Models
{
    using System.Collections.Generic;
    using BrasaRio.Services.Models.Tags;

    public class UpdateFoldersTags
    {
        public List<ObjectDescriptor> FoldersToUpdate { get; set; }
        public List<TagValue> SetTags { get; set; }
    }
}

/*
 * Node of a tag tree: a descriptor, group and protection flags, and child nodes. Children stays
 * null unless it is assigned.
 */
using System.Collections.Generic;

namespace BrasaRio.Services.Models.Administration.Tags
{
    public class TagTreeItem
    {
        public TagDescriptor TagDescriptor { get; set; }
        public bool IsGroup { get; set; }
        public bool IsProtected { get; set; }
        public List<TagTreeItem> Children { get; set; }
    }
}

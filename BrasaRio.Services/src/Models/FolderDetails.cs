/*
 * Folder properties: name, checked-out flag and detailed tag values, identified by the inherited
 * path.
 */
namespace BrasaRio.Services.Models
{
    using System.Collections.Generic;
    using Tags;

    public class FolderDetails : ObjectDescriptor
    {
        public string Name { get; set; }
        public bool IsCheckedOut { get; set; }
        public List<TagValueDetailed> Tags { get; set; }
    }
}

/*
 * Document properties: name, version number, latest, email, attachment and checked-out flags, and
 * detailed tag values, identified by the inherited path.
 */
namespace BrasaRio.Services.Models
{
    using System.Collections.Generic;
    using Tags;

    public class DocumentDetails : ObjectDescriptor
    {
        public string Name { get; set; }
        public int Version { get; set; }
        public bool IsLatest { get; set; }
        public bool IsEmail { get; set; }
        public bool IsCheckedOut { get; set; }
        public bool IsAttachment { get; set; }
        public List<TagValueDetailed> Tags { get; set; }
    }
}

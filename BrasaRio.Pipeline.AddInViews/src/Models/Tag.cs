/*
 * Tag definition with identifiers, display name, namespace, value type and required flag. Picklist
 * tags carry their choices in PickValues, a dictionary of string to string.
 */
using System.Collections.Generic;

namespace BrasaRio.Pipeline.AddInViews.Models
{
    public class Tag
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string Namespace { get; set; }
        public string Name { get; set; }
        public bool IsRequired { get; set; }
        public TagType Type { get; set; }
        public bool IsPicklist { get; set; }
        public Dictionary<string, string> PickValues { get; set; }
    }
}

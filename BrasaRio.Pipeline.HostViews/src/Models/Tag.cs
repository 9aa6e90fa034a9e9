using System.Collections.Generic;

namespace BrasaRio.Pipeline.HostViews.Models
{
    /// <summary>
    /// Tag definition. It is not marked serializable, unlike the result classes.
    /// </summary>
    public class Tag
    {
        public string Id { get; set; }

        // Tags have a unique name, which consists of a namespace and the name
        public string DisplayName { get; set; }

        public string Namespace { get; set; }
        public string Name { get; set; }

        public bool IsRequired { get; set; }

        // Tags may have an underlying, native type from the document management system, 
        // e.g. to define if a text box can contain multiple lines
        public TagType Type { get; set; }

        // Determines if the tag supports only predefined values (picklist)
        public bool IsPicklist { get; set; }

        /// <summary>
        /// Values offered when IsPicklist is set.
        /// </summary>
        public Dictionary<string, string> PickValues { get; set; }
    }

    /// <summary>
    /// The order of these members sets their numeric values, so reordering changes stored or
    /// exchanged values.
    /// </summary>
    public enum TagType
    {
        String,
        StringMultiline,
        Date,
        Integer,
        Decimal,
        UserName,
        FileSize,
        Template
    }
}

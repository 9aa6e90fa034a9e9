using System;
using System.Collections.Generic;

namespace BrasaRio.Pipeline.AddInContracts.Models
{
    /// <summary>
    /// Tag definition
    /// </summary>
    [Serializable]
    public class Tag
    {
        /// <summary>
        /// Tag identifier, the same kind of id used in TagsPluginResult lists.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Caption shown to users; it can differ from Name.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Kept separately from Name.
        /// </summary>
        public string Namespace { get; set; }

        /// <summary>
        /// Name without the namespace.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Plain flag; nothing in this class enforces it.
        /// </summary>
        public bool IsRequired { get; set; }

        /// <summary>
        /// A plain int with no enum attached here.
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// content of picklist or null if this tag is not a picklist
        /// Display Value, Actual Value
        /// </summary>
        public Dictionary<string, string> PickValues { get; set; }
    }
}

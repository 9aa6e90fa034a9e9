/*
 * Describes a tag's value type: its kind, picklist and multiline flags, default value, allowed
 * picklist values and a type-specific constraints object, such as the integer, decimal or string
 * constraint classes. Only code in this assembly can set FilePath.
 */
using System.Collections.Generic;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Models.Tags;
using Newtonsoft.Json;

namespace BrasaRio.Services.Models.Administration.Tags
{
    public class TypeDefinition : ITypeDefinition
    {
        public string FilePath { get; internal set; }
        public string Name { get; set; }
        public TagType Type { get; set; }
        public bool IsPicklist { get; set; }
        public bool IsMultiline { get; set; }
        public object DefaultValue { get; set; }
        public List<PickListValue> Values { get; set; }
        public ITypeConstraints Constraints { get; set; }
    }
}

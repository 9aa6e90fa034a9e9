using System.Collections.Generic;
using BrasaRio.Services.Models.Json;
using BrasaRio.Services.Models.Tags;
using Newtonsoft.Json;

namespace BrasaRio.Services.Abstracts.Tags
{
    [JsonConverter(typeof(TypeDefinitionConverter))]
    public interface ITypeDefinition
    {
        string FilePath { get; }

        string Name { get; }

        TagType Type { get; }

        bool IsPicklist { get; }

        bool IsMultiline { get; }

        object DefaultValue { get; }

        List<PickListValue> Values { get;}

        ITypeConstraints Constraints { get; }
    }
}

using BrasaRio.Services.Models.Json;
using Newtonsoft.Json;

namespace BrasaRio.Services.Abstracts.Tags
{
    [JsonConverter(typeof(TagDescriptorConverter))]
    public interface ITagDescriptor
    {
        string Id { get; } //Property Name with namespace concatenation as returned by WebDAV

        string InternalName { get; } //Internal BrasaRio Id

        string Namespace { get;  }

        string Name { get; } //Property Name without namespace as returned by WebDAV

        string DisplayName { get;  }

        string FilePath { get; } //Where file for this tag stored     
    }
}

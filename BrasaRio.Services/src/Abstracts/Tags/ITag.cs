using System.Xml.Serialization;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Json;
using BrasaRio.Services.Models.Tags;
using Newtonsoft.Json;

namespace BrasaRio.Services.Abstracts.Tags
{
    [JsonConverter(typeof(TagConverter))]
    public interface ITag
    {
        ITagDescriptor Descriptor { get; }

        string Sequence { get; }

        string ParentGroupName { get; }

        bool IsViewable { get; }

        bool IsEditable { get;  }

        bool IsQueryable { get; }

        bool CanUseForFolder { get; }

        bool CanUseAsColumn { get; }

        bool MultipleOccurrenceAllowed { get; }

        ITypeDefinition TypeDefinition { get; }

        //Administration specific
        string Tooltip { get; }
    }
}

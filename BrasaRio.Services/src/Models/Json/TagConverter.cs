/*
 * Lets Json.NET deserialize ITag members by always creating a concrete Tag and then populating it
 * from the JSON.
 */
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Models.Administration.Tags;
using Newtonsoft.Json.Converters;

namespace BrasaRio.Services.Models.Json
{
    public class TagConverter : CustomCreationConverter<ITag>
    {
        public override ITag Create(System.Type objectType)
        {
            return new Tag();
        }
    }
}

/*
 * Lets Json.NET deserialize ITypeDefinition members by creating a new TypeDefinition, which it
 * then fills from the JSON properties.
 */
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Models.Administration.Tags;
using Newtonsoft.Json.Converters;

namespace BrasaRio.Services.Models.Json
{
    public class TypeDefinitionConverter : CustomCreationConverter<ITypeDefinition> 
    {
        public override ITypeDefinition Create(System.Type objectType)
        {
            return new TypeDefinition();
        }
    }
}

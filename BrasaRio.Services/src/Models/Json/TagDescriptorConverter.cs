/*
 * Lets Json.NET deserialize ITagDescriptor members by creating a new TagDescriptor, which it then
 * fills from the JSON properties.
 */
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Models.Administration.Tags;
using Newtonsoft.Json.Converters;

namespace BrasaRio.Services.Models.Json
{
    public class TagDescriptorConverter : CustomCreationConverter<ITagDescriptor>
    {
         public override ITagDescriptor Create(System.Type objectType)
         {
            return new TagDescriptor();
         } 
     }
}

/*
 * Serializes NavigationHistory with type-name embedding switched off, so neither direction writes
 * or honors $type metadata for it. Both methods set these options on the serializer they receive,
 * and the options stay set after the call returns. Any later use of that same serializer therefore
 * sees TypeNameHandling.None.
 */
using Newtonsoft.Json;

namespace BrasaRio.Services.Models.Json
{
    public class NavigationHistoryConverter : JsonConverter<NavigationHistory>
    {
        public override void WriteJson(JsonWriter writer, NavigationHistory value, JsonSerializer serializer)
        {
            serializer.TypeNameHandling = TypeNameHandling.None;
            serializer.TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple;
            serializer.Serialize(writer, value);
        }

        public override NavigationHistory ReadJson(JsonReader reader, System.Type objectType, NavigationHistory existingValue,
            bool hasExistingValue, JsonSerializer serializer)
        {
            serializer.TypeNameHandling = TypeNameHandling.None;
            serializer.TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple;
            return serializer.Deserialize<NavigationHistory>(reader);
        }
    }
}

/*
 * Converts DavPath to and from JSON. On read it accepts both a plain string and an older object
 * form. On write it always emits the string form.
 */
using BrasaRio.WebDavClient.Models;
using Newtonsoft.Json;

namespace BrasaRio.Services.Models.Json
{
    public class DavPathConverter : JsonConverter
    {
        public override bool CanConvert(System.Type objectType)
        {
            return objectType == typeof(DavPath);
        }

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            DavPath result = null;

            if (reader.TokenType == JsonToken.StartObject)
            {
                result = serializer.Deserialize<DavPath>(reader);//old version of the serialzed value
            }
            else
            {
                result = new DavPath((string)reader.Value);
            }

            // Falls back to the root path when deserialization gave null, or when a string token
            // was null or empty. After the object branch the reader rests on EndObject, which
            // skips the string test, so an empty string yields the root while any non-null object
            // result is kept.
            if (result == null || reader.TokenType != JsonToken.EndObject && (reader.Value == null || string.IsNullOrEmpty((string)reader.Value)))
            {
                result = DavPath.CreateRootPath();
            }
            
            return result;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value.ToString());
        }
    }
}

/*
 * Converts lists of T to and from JSON text with Newtonsoft.Json. Enums are written as their names
 * and no type metadata is emitted. Null and empty are folded together in both directions: a null
 * or empty list is written as an empty string, and an empty or null string is read back as a new
 * empty list. A null list therefore comes back as an empty list after a round trip.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BrasaRio.Pipeline.HostAdapters
{
    public static class SerializerHelper<T>
    {
        public static string SerializeList(IList<T> items)
        {
            if ((items == null) || (items.Count == 0))
            {
                return string.Empty;
            }

            using (var sw = new StringWriter())
            {
                using (var jsonWriter = new JsonTextWriter(sw))
                {
                    var ser = new JsonSerializer
                        {
                            Formatting = Formatting.Indented,
                            Converters = { new StringEnumConverter() },
                            TypeNameHandling = TypeNameHandling.None,
                        };
                    // The list is serialized as List<T>, which matches the type DeserializeList
                    // asks for.
                    ser.Serialize(jsonWriter, items, typeof(List<T>));
                }
                return sw.ToString();
            }
        }

        public static List<T> DeserializeList(string content)
        {
            if ((content == null) || string.IsNullOrEmpty(content))
            {
                return new List<T>();
            }

            using (var sr = new StringReader(content))
            using (var reader = new JsonTextReader(sr))
            {
                var serializer = new JsonSerializer
                    {
                        Converters = { new StringEnumConverter() },
                        TypeNameHandling = TypeNameHandling.None
                    };
                // StringEnumConverter is registered here as well, so enum names written by
                // SerializeList can be read back.
                return serializer.Deserialize<List<T>>(reader);
            }
        }
    }
}

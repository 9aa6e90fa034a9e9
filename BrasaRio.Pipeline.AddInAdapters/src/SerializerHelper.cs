/*
 * Converts lists of T to and from JSON with Newtonsoft.Json, writing enums by name and embedding
 * no type names; output is indented.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BrasaRio.Pipeline.AddInAdapters
{
	public static class SerializerHelper<T>
	{
		public static string SerializeList(IList<T> items)
		{
			using (var sw = new StringWriter())
			{
				using (var writer = new JsonTextWriter(sw))
				{
					var serializer = new JsonSerializer
					{
						Formatting = Formatting.Indented
					};
					serializer.Converters.Add(new StringEnumConverter());
					serializer.TypeNameHandling = TypeNameHandling.None;
					serializer.Serialize(writer, items, typeof(List<T>));
				}
				return sw.ToString();
			}
		}

		public static List<T> DeserializeList(string content)
		{
			// Null or empty content yields an empty list rather than a parse error.
			if (content == null || string.IsNullOrEmpty(content))
			{
				return new List<T>();
			}

			using (var st = new StringReader(content))
			{
				using (var reader = new JsonTextReader(st))
				{
					var serializer = new JsonSerializer();
					serializer.Converters.Add(new StringEnumConverter());
					serializer.TypeNameHandling = TypeNameHandling.None;
					// Content that is the JSON literal null yields null here, since only null or
					// empty input is caught above.
					return serializer.Deserialize<List<T>>(reader);
				}
			}
		}
	}
}

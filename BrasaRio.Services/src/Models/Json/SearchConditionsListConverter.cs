/*
 * Round-trips a list of ISearchCondition through JSON with embedded $type names, so each entry
 * comes back as its concrete class, such as StringSearchCondition. Both directions switch the
 * serializer to TypeNameHandling.Auto with simple assembly names, then restore the caller's
 * settings in finally. Reading first loads the whole token tree and checks every $type against
 * three allowed assemblies; only then does it build objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Models.Administration.Tags;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrasaRio.Services.Models.Json
{
    public class SearchConditionsListConverter : JsonConverter<List<ISearchCondition>>
    {
        public override void WriteJson(JsonWriter writer, List<ISearchCondition> value, JsonSerializer serializer)
        {
            // The previous settings are saved so the shared serializer gets them back even if
            // serialization throws.
            var previousHandling = serializer.TypeNameHandling;
            var previousFormat = serializer.TypeNameAssemblyFormatHandling;
            // Auto writes $type only where the runtime type differs from the declared type. For a
            // list of an interface, that means every element.
            serializer.TypeNameHandling = TypeNameHandling.Auto;
            serializer.TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple;
            try
            {
                serializer.Serialize(writer, value);
            }
            finally
            {
                serializer.TypeNameHandling = previousHandling;
                serializer.TypeNameAssemblyFormatHandling = previousFormat;
            }
        }

        public override List<ISearchCondition> ReadJson(JsonReader reader, System.Type objectType, List<ISearchCondition> existingValue, bool hasExistingValue,
            JsonSerializer serializer)
        {
            var previousHandling = serializer.TypeNameHandling;
            var previousFormat = serializer.TypeNameAssemblyFormatHandling;
            serializer.TypeNameHandling = TypeNameHandling.Auto;
            serializer.TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple;
            try
            {
                // Loading into a JToken first means no condition object is created until
                // EnsureKnownTypes has checked every $type in the payload.
                var token = JToken.Load(reader);
                EnsureKnownTypes(token, serializer);
                return token.ToObject<List<ISearchCondition>>(serializer);
            }
            finally
            {
                serializer.TypeNameHandling = previousHandling;
                serializer.TypeNameAssemblyFormatHandling = previousFormat;
            }
        }

        /// <summary>
        /// Throws JsonSerializationException at the first $type, at any depth, that is not a
        /// string, that the binder yields null for, or whose assembly is not one of the three
        /// listed. A token that is not a container has nothing to check.
        /// </summary>
        private static void EnsureKnownTypes(JToken token, JsonSerializer serializer)
        {
            if (!(token is JContainer container))
                return;

            var knownAssemblies = new[]
            {
                typeof(ISearchCondition).Assembly,
                typeof(ITagDescriptor).Assembly,
                typeof(SearchConditionsListConverter).Assembly
            };

            foreach (var property in container.DescendantsAndSelf().OfType<JProperty>().Where(p => p.Name == "$type"))
            {
                var typeName = property.Value.Type == JTokenType.String ? (string)property.Value : null;
                var type = typeName == null ? null : ResolveType(typeName, serializer);
                if (type == null || !knownAssemblies.Contains(type.Assembly))
                    throw new JsonSerializationException($"Type '{typeName}' is not allowed in search conditions.");
            }
        }

        /// <summary>
        /// Splits an assembly-qualified name at its first top-level comma and passes both parts to
        /// the serializer's binder. Brackets are counted so that commas inside generic arguments
        /// are skipped. For 'A.B`1[[C.D, X]], Y', the inner comma is at depth 2, giving type
        /// 'A.B`1[[C.D, X]]' and assembly 'Y'. With no top-level comma, the assembly name is null.
        /// </summary>
        private static Type ResolveType(string typeName, JsonSerializer serializer)
        {
            var depth = 0;
            for (var i = 0; i < typeName.Length; i++)
            {
                if (typeName[i] == '[')
                    depth++;
                else if (typeName[i] == ']')
                    depth--;
                else if (typeName[i] == ',' && depth == 0)
                    return serializer.SerializationBinder.BindToType(typeName.Substring(i + 1).Trim(), typeName.Substring(0, i).Trim());
            }

            return serializer.SerializationBinder.BindToType(null, typeName.Trim());
        }
    }
}

/*
 * Holds the groups, type definitions and tags read so far, which TagReader looks up when resolving
 * parent restrictions and named types.
 */
using System.Collections.Generic;
using BrasaRio.Services.Models.Administration.Tags;

namespace BrasaRio.Services.Concrete.Internal.Tags
{
    /// <summary>
    /// Class of temporary variables (Cache) 
    /// </summary>
    internal class TagsCache
    {
        internal List<TagGroup> Groups { get; set; }
        internal List<TypeDefinition> TypeDefinitions { get; set; }
        internal List<Tag> Tags { get; set; }
    }
}

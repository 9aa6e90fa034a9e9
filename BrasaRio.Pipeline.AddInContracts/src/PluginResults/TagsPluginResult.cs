using System;
using System.Collections.Generic;

namespace BrasaRio.Pipeline.AddInContracts.PluginResults
{
    /// <summary>
    /// Tag lists produced by a tag merge (the return type of IMergeExtension.MergeTagsToSet).
    /// Marked Serializable so it can be passed by value across the add-in boundary.
    /// </summary>
    [Serializable]
    public class TagsPluginResult : PluginResult
    {
        /// <summary>
        /// Declared as IList, while the missing and not-existing lists are concrete List; callers
        /// should not assume one collection type for all four.
        /// </summary>
        public IList<string> TagIds { get; set; }

        /// <summary>
        /// Any of these lists may be null, because nothing here initializes them.
        /// </summary>
        public List<string> MissingTagIds { get; set; }

        /// <summary>
        /// List of field is not found among tags of master/child file
        /// </summary>
        public List<string> NotExistingTagIds { get; set; }

        /// <summary>
        /// Holds tag ids, like the other lists; it can be null when unset.
        /// </summary>
        public IList<string> NestedTagIds { get; set; }
    }
}

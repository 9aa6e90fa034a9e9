/*
 * Plugin result that groups tag ids into four lists: set, missing, not existing and nested. Each
 * list is created empty, so callers can add to it without null checks.
 */
using System;
using System.Collections.Generic;

namespace BrasaRio.Pipeline.AddInViews.PluginResults
{
    [Serializable]
    public class TagsPluginResult : PluginResult
    {
        public List<string> TagIds { get; set; }
        public List<string> MissingTagIds { get; set; }
        public List<string> NotExistingTagIds { get; set; }
        public List<string> NestedTagIds { get; set; }

        /// <summary>
        /// Chains to the bool constructor with false, so a default result is unsuccessful but still
        /// has all four lists allocated.
        /// </summary>
        public TagsPluginResult() : this(false)
        {
        }

        public TagsPluginResult(bool success) : base(success)
        {
            TagIds = new List<string>();
            MissingTagIds = new List<string>();
            NotExistingTagIds = new List<string>();
            NestedTagIds = new List<string>();
        }
    }
}

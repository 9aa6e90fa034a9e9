/*
 * Returned by IMergeExtension.MergeTagsToSet, this holds four separate lists of tag ids: the tags
 * themselves, the missing ones, the ones that do not exist and the nested ones. It keeps Success
 * and ErrorMessage from PluginResult.
 */
using System;
using System.Collections.Generic;

namespace BrasaRio.Pipeline.HostViews.PluginResults
{
    [Serializable]
    public class TagsPluginResult : PluginResult
    {
        public List<string> TagIds
        {
            get;
            set;
        }
        public List<string> MissingTagIds
        {
            get;
            set;
        }
        public List<string> NotExistingTagIds
        {
            get;
            set;
        }
        public List<string> NestedTagIds
        {
            get;
            set;
        }
    }
}

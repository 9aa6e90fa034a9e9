/*
 * This is the input to IPluginApi.RunSearch: a scope item, all-or-any matching, a files or folders
 * filter, result columns, a result cap and CanLoadMore. Conditions may mix any ISearchCondition
 * kinds.
 */
using System;
using System.Collections.Generic;

using BrasaRio.Pipeline.HostViews.Models.Search;

namespace BrasaRio.Pipeline.HostViews.Models
{
    [Serializable]
    public class SearchCriteria
    {
        public ItemDescriptor Scope { get; set; }

        public SearchType Type { get; set; }

        public SearchedObjectType ObjectType { get; set; }

        public List<Tag> Columns { get; set; }

        public List<ISearchCondition> Conditions { get; set; }

        public int ResultLimit { get; set; }

        public bool CanLoadMore { get; set; }

        public SearchCriteria()
        {
        }
    }
}

/*
 * Serializable search request: the scope item, all-or-any matching of conditions, the object
 * kinds, the result columns, the conditions and a result limit, plus a flag for loading more.
 */
using System;
using System.Collections.Generic;
using BrasaRio.Pipeline.AddInViews.Models.Search;

namespace BrasaRio.Pipeline.AddInViews.Models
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
    }
}

/*
 * Describes one search run through IPluginApi.RunSearch: the item whose contents are searched, the
 * conditions to test, which columns to return and how many items. Type and ObjectType are stored
 * as plain ints, not as enums.
 */
using BrasaRio.Pipeline.AddInContracts.Models.Search;
using System;
using System.Collections.Generic;

namespace BrasaRio.Pipeline.AddInContracts.Models
{
    [Serializable]
    public class SearchCriteria
    {
        public ItemDescriptor Scope { get; set; }

        public int Type { get; set; }

        public int ObjectType { get; set; }

        public string Columns { get; set; }

        /// <summary>
        /// List of search conditions
        /// </summary>
        public List<ISearchCondition> Conditions { get; set; }

        /// <summary>
        /// Number of returned items
        /// </summary>
        public int ResultLimit { get; set; }

        public bool CanLoadMore { get; set; }
    }
}

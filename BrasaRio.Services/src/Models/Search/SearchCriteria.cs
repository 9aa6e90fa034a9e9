/*
 * Complete search request: scope object, search type, searched object type, result columns,
 * conditions and result limit.
 */
using System.Collections.Generic;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Models.Json;
using Newtonsoft.Json;

namespace BrasaRio.Services.Models.Search
{
    public class SearchCriteria
    {
        public ObjectDescriptor Scope { get; set; }
        public SearchType Type { get; set; }
        public SearchedObjectType ObjectType { get; set; }
        public List<ITagDescriptor> Columns { get; set; }

        /// <summary>
        /// The converter embeds $type names, so each concrete condition class survives a JSON round
        /// trip, and only types from its allowed assemblies are read back.
        /// </summary>
        [JsonConverter(typeof(SearchConditionsListConverter))]
        public List<ISearchCondition> Conditions { get; set; }

        public int ResultLimit { get; set; }
        public bool CanLoadMore { get; set; }
    }
}

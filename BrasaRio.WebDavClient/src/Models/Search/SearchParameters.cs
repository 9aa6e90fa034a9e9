using System.Collections.Generic;

namespace BrasaRio.WebDavClient.Models.Search
{
    /// <summary>
    /// The first of PropertiesToFind is also the sort key. A null Limit asks for 50 results.
    /// </summary>
    public class SearchParameters
    {
        public List<PropertyToFind> PropertiesToFind { get; set; }
        public string ScopePath { get; set; }
        public Depth Depth { get; set; }
        public int? Limit { get; set; }
        public SearchCriteria SearchCriteria { get; set; }
    }
}

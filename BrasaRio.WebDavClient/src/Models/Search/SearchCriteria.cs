using System.Collections.Generic;

namespace BrasaRio.WebDavClient.Models.Search
{
    /// <summary>
    /// SearchType joins the conditions with and/or; ObjectType limits the hits to files or
    /// folders.
    /// </summary>
    public class SearchCriteria
    {
        public SearchType SearchType { get; set; }
        public SearchedObjectType ObjectType { get; set; }
        public List<SearchCondition> Conditions { get; set; }
    }
}

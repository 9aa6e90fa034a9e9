using System.Collections.Generic;

namespace BrasaRio.WebDavClient.Models
{
    /// <summary>
    /// CanLoadMore is true when the server cut the results at the limit.
    /// </summary>
    public class SearchResult : Result<CommonErrorCode>
    {
        public List<FoundObject> FoundObjects { get; set; }
        public bool CanLoadMore { get; set; }
    }
}

/*
 * Search output: the result list view plus paging state.
 */
namespace BrasaRio.Services.Models.Search
{
    public class SearchResult
    {
        public ListView SearchResults { get; set; }
        
        public bool CanLoadMore { get; set; }

        public int ResultLimit { get; set; }
    }
}

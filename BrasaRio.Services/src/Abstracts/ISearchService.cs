/*
 * Backs search: suggests objects and tags, lists users, runs a full search from SearchCriteria,
 * and supplies the result columns.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Search;
using BrasaRio.Services.Models.Tags;

namespace BrasaRio.Services.Abstracts
{
    public interface ISearchService
    {
        Task<List<ListViewItem>> SuggestObjects(SimpleSearchParameters simpleSearchParameters);

        Task<List<ITag>> SuggestTags(string text);

        /// <summary>
        /// Users come back as PickListValue entries, ready for a pick list.
        /// </summary>
        Task<List<PickListValue>> GetUsersList();

        Task<SearchResult> Search(SearchCriteria criteria);

        Task<List<ITagDescriptor>> GetSearchColumns();
    }
}

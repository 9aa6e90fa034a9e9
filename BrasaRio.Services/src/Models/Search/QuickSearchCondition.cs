/*
 * Free-text search condition; unlike tag conditions, it names no tag.
 */
using BrasaRio.Services.Abstracts;

namespace BrasaRio.Services.Models.Search
{
    public class QuickSearchCondition : ISearchCondition
    {
        public string Text { get; set; }
    }
}

/*
 * Search condition that holds free text and is not tied to any tag.
 */
namespace BrasaRio.Pipeline.AddInViews.Models.Search
{
    public class QuickSearchCondition : ISearchCondition
    {
        public string Text { get; set; }
    }
}

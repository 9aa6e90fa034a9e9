/*
 * A free-text condition that implements ISearchCondition directly, with no Tag or PropertyName.
 */
namespace BrasaRio.Pipeline.HostViews.Models.Search
{
    public class QuickSearchCondition : ISearchCondition
    {
        public string Text { get; set; }
    }
}

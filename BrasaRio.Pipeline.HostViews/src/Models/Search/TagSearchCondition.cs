/*
 * The base for tag conditions, naming the Tag and PropertyName under test.
 */
namespace BrasaRio.Pipeline.HostViews.Models.Search
{
    public abstract class TagSearchCondition : ISearchCondition
    {
        public Tag Tag { get; set; }

        public string PropertyName { get; set; }
    }
}

/*
 * Abstract base for conditions bound to a tag or property name.
 */
namespace BrasaRio.Pipeline.AddInViews.Models.Search
{
    public abstract class TagSearchCondition : ISearchCondition
    {
        public Tag Tag { get; set; }
        public string PropertyName { get; set; }
    }
}

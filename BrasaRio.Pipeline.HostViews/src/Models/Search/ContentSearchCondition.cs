/*
 * A full-text condition that applies a ContentSearchOperator to the string Value.
 */
namespace BrasaRio.Pipeline.HostViews.Models.Search
{
    public class ContentSearchCondition : TagSearchCondition
    {
        public ContentSearchOperator Operator { get; set; }

        public string Value { get; set; }
    }
}

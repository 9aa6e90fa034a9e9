/*
 * Tag condition that matches content text using a chosen operator.
 */
namespace BrasaRio.Pipeline.AddInViews.Models.Search
{
    public class ContentSearchCondition : TagSearchCondition
    {
        public ContentSearchOperator Operator { get; set; }
        public string Value { get; set; }
    }
}

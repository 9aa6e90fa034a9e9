/*
 * Tag condition that matches text by contains, begins, ends or is.
 */
namespace BrasaRio.Pipeline.AddInViews.Models.Search
{
    public class StringSearchCondition : TagSearchCondition
    {
        public StringSearchOperator Operator { get; set; }
        public string Value { get; set; }
    }
}

/*
 * Tag condition that compares an integer value using an integer operator.
 */
namespace BrasaRio.Pipeline.AddInViews.Models.Search
{
    public class IntegerSearchCondition : TagSearchCondition
    {
        public IntegerSearchOperator Operator { get; set; }
        public int Value { get; set; }
    }
}

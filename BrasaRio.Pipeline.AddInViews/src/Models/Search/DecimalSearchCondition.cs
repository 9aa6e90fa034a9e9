/*
 * Tag condition that compares a decimal value and reuses the integer comparison operators.
 */
namespace BrasaRio.Pipeline.AddInViews.Models.Search
{
    public class DecimalSearchCondition : TagSearchCondition
    {
        public IntegerSearchOperator Operator { get; set; }
        public decimal Value { get; set; }
    }
}

/*
 * A decimal tag condition that reuses IntegerSearchOperator's Equals, GreaterOrEquals and
 * LessOrEquals.
 */
namespace BrasaRio.Pipeline.HostViews.Models.Search
{
    public class DecimalSearchCondition : TagSearchCondition
    {
        public IntegerSearchOperator Operator { get; set; }

        public decimal Value { get; set; }
    }
}

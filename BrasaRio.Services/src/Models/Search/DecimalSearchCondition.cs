/*
 * Decimal tag condition; reuses IntegerSearchOperator for its comparison.
 */
namespace BrasaRio.Services.Models.Search
{
    public class DecimalSearchCondition : TagSearchCondition
    {
        public IntegerSearchOperator Operator { get; set; }

        public decimal Value { get; set; }
    }
}

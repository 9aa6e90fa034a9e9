/*
 * Decimal condition on a tag or property, sharing IntegerSearchOperator with
 * IntegerSearchCondition.
 */
using System;

namespace BrasaRio.Pipeline.AddInContracts.Models.Search
{
    [Serializable]
    public class DecimalSearchCondition : TagSearchCondition
    {
        public IntegerSearchOperator Operator { get; set; }

        public decimal Value { get; set; }
    }
}

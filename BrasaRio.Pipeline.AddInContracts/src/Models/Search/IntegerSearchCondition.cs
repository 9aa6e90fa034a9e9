/*
 * Whole-number condition on a tag or property, compared with an int Value through
 * IntegerSearchOperator.
 */
using System;

namespace BrasaRio.Pipeline.AddInContracts.Models.Search
{
    [Serializable]
    public class IntegerSearchCondition : TagSearchCondition
    {
        public IntegerSearchOperator Operator { get; set; }

        public int Value { get; set; }
    }
}

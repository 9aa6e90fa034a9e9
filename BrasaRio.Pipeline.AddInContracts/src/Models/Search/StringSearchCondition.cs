/*
 * Text condition on a tag or property, compared with Value by a StringSearchOperator.
 */
using System;

namespace BrasaRio.Pipeline.AddInContracts.Models.Search
{
    [Serializable]
    public class StringSearchCondition : TagSearchCondition
    {
        public StringSearchOperator Operator { get; set; }

        public string Value { get; set; }
    }
}

/*
 * Condition comparing Value with a tag or property through one of the word-matching operators.
 */
using System;

namespace BrasaRio.Pipeline.AddInContracts.Models.Search
{
    [Serializable]
    public class ContentSearchCondition : TagSearchCondition
    {
        public ContentSearchOperator Operator { get; set; }

        public string Value { get; set; }
    }
}

/*
 * Date condition on a tag or property, compared with a DateTime Value through a
 * DateSearchOperator.
 */
using System;

namespace BrasaRio.Pipeline.AddInContracts.Models.Search
{
    [Serializable]
    public class DateSearchCondition : TagSearchCondition
    {
        public DateSearchOperator Operator { get; set; }

        public DateTime Value { get; set; }
    }
}

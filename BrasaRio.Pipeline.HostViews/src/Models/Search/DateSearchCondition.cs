/*
 * A tag condition that compares a DateTime Value using a DateSearchOperator.
 */
using System;

namespace BrasaRio.Pipeline.HostViews.Models.Search
{
    public class DateSearchCondition : TagSearchCondition
    {
        public DateSearchOperator Operator { get; set; }

        public DateTime Value { get; set; }
    }
}

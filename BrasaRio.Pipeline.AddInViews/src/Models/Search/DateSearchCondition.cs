/*
 * Tag condition that compares a date value using a date operator.
 */
using System;

namespace BrasaRio.Pipeline.AddInViews.Models.Search
{
    public class DateSearchCondition : TagSearchCondition
    {
        public DateSearchOperator Operator { get; set; }
        public DateTime Value { get; set; }
    }
}

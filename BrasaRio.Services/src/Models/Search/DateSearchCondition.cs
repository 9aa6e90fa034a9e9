/*
 * Tag search condition comparing a DateTime Value using a DateSearchOperator.
 */
using System;

namespace BrasaRio.Services.Models.Search
{
    public class DateSearchCondition : TagSearchCondition
    {
        public DateSearchOperator Operator { get; set; }

        public DateTime Value { get; set; }
    }
}

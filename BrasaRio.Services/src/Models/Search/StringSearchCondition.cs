/*
 * Tag condition that pairs a string operator with a comparison value.
 */
using BrasaRio.Services.Models.Administration.Tags;

namespace BrasaRio.Services.Models.Search
{
    public class StringSearchCondition : TagSearchCondition
    {
        public StringSearchOperator Operator { get; set; }

        public string Value { get; set; }
    }
}

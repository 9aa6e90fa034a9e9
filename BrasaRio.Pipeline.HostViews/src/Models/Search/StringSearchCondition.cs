/*
 * A text tag condition: Value is matched by contains, begins, ends or is.
 */
namespace BrasaRio.Pipeline.HostViews.Models.Search
{
    public class StringSearchCondition : TagSearchCondition
    {
        public StringSearchOperator Operator { get; set; }

        public string Value { get; set; }
    }
}

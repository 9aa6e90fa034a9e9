/*
 * An integer tag condition compared with Equals, GreaterOrEquals or LessOrEquals.
 */
namespace BrasaRio.Pipeline.HostViews.Models.Search
{
    public class IntegerSearchCondition : TagSearchCondition
    {
        public IntegerSearchOperator Operator { get; set; }

        public int Value { get; set; }
    }
}

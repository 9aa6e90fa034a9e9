/*
 * Tag search condition comparing an int Value using an IntegerSearchOperator.
 */
namespace BrasaRio.Services.Models.Search
{
    public class IntegerSearchCondition : TagSearchCondition
    {
        public IntegerSearchOperator Operator { get; set; }

        public int Value { get; set; }
    }
}

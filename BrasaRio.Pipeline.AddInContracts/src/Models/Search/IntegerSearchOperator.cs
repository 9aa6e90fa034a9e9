/*
 * Comparisons shared by both IntegerSearchCondition and DecimalSearchCondition for their numeric
 * Value.
 */
namespace BrasaRio.Pipeline.AddInContracts.Models.Search
{
    public enum IntegerSearchOperator
    {
        Equals,

        GreaterOrEquals,

        LessOrEquals
    }
}

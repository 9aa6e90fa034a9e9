/*
 * The two comparisons a FileSizeSearchCondition can apply to its Value and Unit.
 */
namespace BrasaRio.Pipeline.AddInContracts.Models.Search
{
    public enum FileSizeSearchOperator
    {
        GreaterOrEquals,

        Less
    }
}

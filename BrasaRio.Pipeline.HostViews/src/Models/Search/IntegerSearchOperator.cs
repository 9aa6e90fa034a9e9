/*
 * The inclusive comparisons shared by the integer and decimal conditions; there is no strict
 * greater-than.
 */
namespace BrasaRio.Pipeline.HostViews.Models.Search
{
    public enum IntegerSearchOperator
    {
        Equals,
        GreaterOrEquals,
        LessOrEquals
    }
}

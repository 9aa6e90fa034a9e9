/*
 * Numeric comparisons (equal, at least, at most) used by integer and decimal conditions.
 */
namespace BrasaRio.Pipeline.AddInViews.Models.Search
{
    public enum IntegerSearchOperator
    {
        Equals,
        GreaterOrEquals,
        LessOrEquals
    }
}

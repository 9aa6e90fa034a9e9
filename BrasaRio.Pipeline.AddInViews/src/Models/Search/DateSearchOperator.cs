/*
 * Date comparisons: exact, before, after, or the current or previous week or month.
 */
namespace BrasaRio.Pipeline.AddInViews.Models.Search
{
    public enum DateSearchOperator
    {
        Exactly,
        Before,
        After,
        ThisWeek,
        LastWeek,
        ThisMonth,
        LastMonth
    }
}

/*
 * Date comparisons: a fixed date with Exactly, Before or After, plus week and month ranges.
 */
namespace BrasaRio.Pipeline.HostViews.Models.Search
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

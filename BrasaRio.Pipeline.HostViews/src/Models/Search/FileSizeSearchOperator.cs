/*
 * Only two size comparisons exist: at least the value, or below it.
 */
namespace BrasaRio.Pipeline.HostViews.Models.Search
{
    public enum FileSizeSearchOperator
    {
        GreaterOrEquals,
        Less
    }
}

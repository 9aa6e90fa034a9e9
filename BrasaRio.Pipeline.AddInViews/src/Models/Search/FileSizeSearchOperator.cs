/*
 * File size comparisons: at least the value, or less than it.
 */
namespace BrasaRio.Pipeline.AddInViews.Models.Search
{
    public enum FileSizeSearchOperator
    {
        GreaterOrEquals,
        Less
    }
}

/*
 * Whether all conditions or any one condition must match.
 */
namespace BrasaRio.Pipeline.AddInViews.Models.Search
{
    public enum SearchType
    {
        All,
        Any
    }
}

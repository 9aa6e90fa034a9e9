/*
 * Whether SearchCriteria requires all of its conditions to match, or any one.
 */
namespace BrasaRio.Pipeline.HostViews.Models.Search
{
    public enum SearchType
    {
        All,
        Any
    }
}

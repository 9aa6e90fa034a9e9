namespace BrasaRio.Pipeline.HostViews.Models.Search
{
    /// <summary>
    /// Marker of the search conditions.
    /// </summary>
    public interface ISearchCondition
    {
    }
}

namespace BrasaRio.Pipeline.AddInViews.Models.Search
{
    /// <summary>
    /// Marker of the search conditions.
    /// </summary>
    public interface ISearchCondition
    {
    }
}

namespace BrasaRio.Pipeline.AddInContracts.Models.Search
{
    /// <summary>
    /// Marker of the search conditions; they cross the pipeline by value.
    /// </summary>
    public interface ISearchCondition
    {
    }
}

namespace BrasaRio.Services.Abstracts
{
    /// <summary>
    /// One condition of a search: a quick-search text or a condition on a tag.
    /// </summary>
    public interface ISearchCondition
    {
    }
}

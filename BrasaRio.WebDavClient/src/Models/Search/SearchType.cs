/*
 * Two ways to join search terms. And is 0 and Or is 1.
 */
namespace BrasaRio.WebDavClient.Models.Search
{
    public enum SearchType
    {
        And,
        Or
    }
}

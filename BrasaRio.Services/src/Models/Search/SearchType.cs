namespace BrasaRio.Services.Models.Search
{
    public enum SearchType
    {
        All,

        Any
    }
}

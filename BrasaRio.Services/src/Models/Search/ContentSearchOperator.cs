namespace BrasaRio.Services.Models.Search
{
    public enum ContentSearchOperator
    {
        AnyWord,

        AllWords,

        Phrase,

        Advanced,

        QuickSearch
    }
}

/*
 * Modes for matching content text, from word lists to phrases.
 */
namespace BrasaRio.Pipeline.AddInViews.Models.Search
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

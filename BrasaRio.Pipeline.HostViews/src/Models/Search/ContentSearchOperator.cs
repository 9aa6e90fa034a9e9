/*
 * The ways a content condition's text is matched, from any word to quick search.
 */
namespace BrasaRio.Pipeline.HostViews.Models.Search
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

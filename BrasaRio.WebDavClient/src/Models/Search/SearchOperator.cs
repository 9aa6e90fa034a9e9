/*
 * Eighteen search operators numbered 0 to 17 in declared order. GreaterOrEquals is 0, so an unset
 * operator reads as GreaterOrEquals, and the values are not flags.
 */
namespace BrasaRio.WebDavClient.Models.Search
{
    public enum SearchOperator
    {
        GreaterOrEquals,
        GreaterThan,
        LessThan,
        LessOrEquals,
        Equals,
        ContentAllWords,
        ContentAnyWord,
        ContentPhrase,
        ContentAdvanced,
        ContentQuickSearch,
        StringContains,
        Begins,
        Ends,
        Is,
        DateLastWeek,
        DateThisWeek,
        DateLastMonth,
        DateThisMonth
    }
}

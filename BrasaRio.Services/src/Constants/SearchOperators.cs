namespace BrasaRio.Services.Constants
{
    internal static class SearchOperators
    {
        internal const string Equal = "equals";

        internal const string Any = "any";

        internal const string ContentAny = "content-any";

        internal const string ContentAll = "content-all";

        internal const string ContentPhrase = "content-phrase";

        internal const string ContentAdvanced = "content-advanced";

        internal const string Quicksearch = "quicksearch";


        internal const string DateEquals = "date-equals";

        internal const string DateOnBefore = "date-on-before";

        internal const string DateOnAfter = "date-on-after";

        internal const string DateThisWeek = "date-this-week";

        internal const string DateLastWeek = "date-last-week";

        internal const string DateThisMonth = "date-this-month";

        internal const string DateLastMonth = "date-last-month";


        internal const string Contains = "contains";

        internal const string Begins = "startswith";

        internal const string Ends = "endswith";


        internal const string IntEquals = "int-equals";

        internal const string IntGreaterEqual = "int-greater-equal";
        
        internal const string IntLessEqual = "int-less-equal";
                
        internal const string IntLess = "int-less";


        internal const string And = "and";

        internal const string Or = "or";

        internal const string SimpleSearch = "$simplesearch$";

        internal const string SelectedPath = "@{selectedpath}";

        internal const string Pattern = "@{pattern}";
    }
}

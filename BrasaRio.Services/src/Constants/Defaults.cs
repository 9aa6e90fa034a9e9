namespace BrasaRio.Services.Constants
{
    internal static class Defaults
    {
        internal const int SearchResultsLimit = 2147483647;
    }
}

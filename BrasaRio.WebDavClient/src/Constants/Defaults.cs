namespace BrasaRio.WebDavClient.Constants
{
    /// <summary>
    /// Fallback values used when the server or caller supplies none.
    /// </summary>
    internal static class Defaults
    {
        /// <summary>
        /// Kept as a string because it is written straight into the XML of a search request.
        /// </summary>
        internal const string NumberSearchResults = "50";
        /// <summary>
        /// Fallback upper limit for how long a share lasts.
        /// </summary>
        internal const int SharesExpireMax = 90;
    }
}

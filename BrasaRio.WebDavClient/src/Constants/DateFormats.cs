namespace BrasaRio.WebDavClient.Constants
{
    /// <summary>
    /// Exact formats tried when a server date does not parse on its own: ISO 8601 as the client
    /// writes it, and the RFC 1123 form of getlastmodified.
    /// </summary>
    internal static class DateFormats
    {
        internal static readonly string[] All =
        {
            "yyyy-MM-ddTHH:mm:ssZ",
            "yyyy-MM-ddTHH:mm:ss.fffZ",
            "yyyy-MM-ddTHH:mm:ss",
            "yyyy-MM-dd HH:mm:ss",
            "ddd, dd MMM yyyy HH:mm:ss 'GMT'",
            "yyyy-MM-dd"
        };
    }
}

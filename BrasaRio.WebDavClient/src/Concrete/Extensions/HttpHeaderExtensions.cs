/*
 * Copies each content header into another collection without validation; values join any the
 * target already holds, and rejected headers are skipped silently.
 */
using System.Net.Http.Headers;

namespace BrasaRio.WebDavClient.Concrete.Extensions
{
    internal static class HttpHeaderExtensions
    {
        public static void CopyTo(
            this HttpContentHeaders fromHeaders,
            HttpContentHeaders toHeaders)
        {
            foreach (var header in fromHeaders)
            {
                toHeaders.TryAddWithoutValidation(header.Key, header.Value);
            }
        }
    }
}

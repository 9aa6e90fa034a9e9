/*
 * XML namespace names for WebDAV properties; DAV: is the standard WebDAV namespace, the others the
 * server's own.
 */
using System.Net.Http;

namespace BrasaRio.WebDavClient.Constants
{
    public static class Namespaces
    {
        public const string BrasaRio = "BRASARIO:";
        public const string Dav = "DAV:";
        public const string DmUser = "DMUSER:";
        public const string Merge = "MERGE:";
    }
}

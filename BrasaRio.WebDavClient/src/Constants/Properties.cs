/*
 * Local names of WebDAV properties, grouped in nested classes named after the Namespaces
 * constants, plus one HTTP request key kept separately.
 */
namespace BrasaRio.WebDavClient.Constants
{
    internal static class Properties
    {
        internal static class Dav
        {
            internal const string DisplayName = "displayname";
        }

        internal static class BrasaRio
        {
            internal const string Checksum = "checksum";
            internal const string FolderMetaTagOrder = "folder-meta-tag-order";
            internal const string ViewColumns = "viewcolumns";
            internal const string Filemetatags = "filemetatags";
            /// <summary>
            /// Capitalised, unlike the other property names; XML names match case-sensitively.
            /// </summary>
            internal const string EmailNotification = "EmailNotification";
        }

        internal static class HttpRequest
        {
            /// <summary>
            /// A key string, not an XML property name, hence its own nested class.
            /// </summary>
            internal const string ProgressCallback = "progressCallback";
        }
    }
}

/*
 * Holds only string names shared by the code that writes and reads the WebDAV XML; there is no
 * logic here.
 */
namespace BrasaRio.WebDavClient.Concrete.Internal
{
    /// <summary>
    /// Prefix, namespaces and element names of the PROPFIND, PROPPATCH and multistatus XML.
    /// </summary>
    internal static class DavConstants
    {
        /// <summary>
        /// The prefix bound to Namespace when elements are written in the WebDAV namespace.
        /// </summary>
        internal const string Dav = "D";
        internal const string Namespace = "DAV:";
        /// <summary>
        /// The server's own property namespace, the same one that holds the WebDav id properties.
        /// </summary>
        internal const string BrasarioNameSpace = "BRASARIO:";
        /// <summary>
        /// The attribute name used to declare a namespace prefix.
        /// </summary>
        internal const string Xmlns = "xmlns";
        internal const string Response = "response";
        internal const string Href = "href";
        internal const string Prop = "prop";
        internal const string Status = "status";
        internal const string Target = "target";
        internal const string PropertyUpdate = "propertyupdate";
        internal const string Set = "set";
        internal const string Remove = "remove";
        internal const string Property = "property";
        internal const string Columnlist = "columnlist";
        internal const string Metataglist = "metataglist";
        internal const string Metatag = "metatag";
        internal const string ViewColumns = "viewcolumns";
        internal const string Filemetatags = "filemetatags";
    }
}

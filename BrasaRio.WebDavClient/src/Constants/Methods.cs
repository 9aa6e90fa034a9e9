/*
 * Each verb is one shared static HttpMethod instance that request code reuses instead of creating
 * a new one per call.
 */
using System.Net.Http;

namespace BrasaRio.WebDavClient.Constants
{
    /// <summary>
    /// The verbs the client sends beyond GET, PUT, HEAD, DELETE and OPTIONS. WebDAV and DeltaV
    /// names where one exists; the server's own verbs are one upper-case word each.
    /// </summary>
    internal static class Methods
    {
        /// <summary>
        /// COPY, MOVE, MKCOL, PROPFIND and PROPPATCH are the WebDAV methods for copying, moving,
        /// folder creation and properties.
        /// </summary>
        internal static readonly HttpMethod Copy = new HttpMethod("COPY");
        internal static readonly HttpMethod Move = new HttpMethod("MOVE");
        internal static readonly HttpMethod MakeCollection = new HttpMethod("MKCOL");
        internal static readonly HttpMethod PropertyFind = new HttpMethod("PROPFIND");
        /// <summary>
        /// The verb text comes from Headers.BPROPFIND rather than a literal, so it follows that
        /// constant.
        /// </summary>
        internal static readonly HttpMethod BatchPropertyFind = new HttpMethod(Headers.BPROPFIND);
        internal static readonly HttpMethod PropertyPatch = new HttpMethod("PROPPATCH");
        internal static readonly HttpMethod Search = new HttpMethod("SEARCH");
        internal static readonly HttpMethod Report = new HttpMethod("REPORT");
        /// <summary>
        /// These versioning verbs follow the DeltaV names.
        /// </summary>
        internal static readonly HttpMethod VersionControl = new HttpMethod("VERSION-CONTROL");
        internal static readonly HttpMethod CheckIn = new HttpMethod("CHECKIN");
        internal static readonly HttpMethod CheckOut = new HttpMethod("CHECKOUT");
        internal static readonly HttpMethod UndoCheckout = new HttpMethod("UNCHECKOUT");
        /// <summary>
        /// From here on the verbs are the server's own, not standard WebDAV or DeltaV.
        /// </summary>
        internal static readonly HttpMethod Trash = new HttpMethod("TRASH");
        internal static readonly HttpMethod Rename = new HttpMethod("RENAME");
        internal static readonly HttpMethod Logout = new HttpMethod("LOGOUT");
        internal static readonly HttpMethod GuidToUrl = new HttpMethod("GUIDTOURL");
        internal static readonly HttpMethod RunReport = new HttpMethod("RUNREPORT");
        /// <summary>
        /// The verb AdministratorHelper's command bodies are sent with.
        /// </summary>
        internal static readonly HttpMethod Admin = new HttpMethod("ADMIN");
        internal static readonly HttpMethod ListNotifications = new HttpMethod("LISTNOTIFICATIONS");
        internal static readonly HttpMethod Combine = new HttpMethod("COMBINE");
        internal static readonly HttpMethod ListShares = new HttpMethod("LISTSHARES");
        internal static readonly HttpMethod SetShare = new HttpMethod("SETSHARE");
        internal static readonly HttpMethod DeleteShare = new HttpMethod("DELETESHARE");
        /// <summary>
        /// The three SMTP verbs pair with the EmailConfiguration model's get, set and test results.
        /// </summary>
        internal static readonly HttpMethod SmtpAdminGet = new HttpMethod("SMTPGET");
        internal static readonly HttpMethod SmtpAdminSet = new HttpMethod("SMTPSET");
        internal static readonly HttpMethod SmtpAdminTest = new HttpMethod("SMTPTEST");
    }
}

/*
 * Holds the XML element names the client uses in its request and response bodies: the root and
 * command elements of admin requests, permissions, license, SMTP settings, users and groups, the
 * WebDAV search grammar, report parameters, shares and multistatus parts. Each is a compile-time
 * constant string that must match the server's name exactly, so case and spelling follow the
 * server rather than C# naming.
 */
namespace BrasaRio.WebDavClient.Constants
{
    /// <summary>
    /// XML element names. Several differ only in case, such as Group/group and User/user, and these
    /// must not be swapped.
    /// </summary>
    internal static class Elements
    {
        /// <summary>
        /// Root element of every admin command, named as the protocol requires.
        /// </summary>
        internal const string BrasarioAdminCommand = "BRASARIOADMIN-2.0";

        /// <summary>
        /// Paired get and set command names, written in lower camel case like the other admin
        /// command names.
        /// </summary>
        internal const string GetPermissions = "getPermissions";
        internal const string SetPermissions = "setPermissions";

        /// <summary>
        /// The server spells these with "Licence".
        /// </summary>
        internal const string GetLicense = "getLicence";
        internal const string ModifyLicense = "modifyLicence";
        internal const string LicenceInfo = "LicenceInfo";
        internal const string SimpleInfo = "SimpleInfo";

        /// <summary>
        /// SMTP configuration names mix styles: the container is upper case with a hyphen, the
        /// fields are lower case, and show-recipients is hyphenated.
        /// </summary>
        internal const string SmtpConfig = "SMTP-Config";
        internal const string Enabled = "enabled";
        internal const string ShowRecipients = "show-recipients";
        internal const string Server = "server";
        internal const string Port = "port";
        internal const string Encryption = "encryption";
        internal const string FromName = "fromname";

        internal const string Test = "test";
        internal const string Name = "name";
        internal const string Password = "password";
        internal const string SmtpTestResponse = "SMTP-TestResponse";

        /// <summary>
        /// Command elements that go directly inside the admin command root; the query builders open
        /// the root first and then exactly one of these commands.
        /// </summary>
        internal const string GetGroupsAndUsers = "getGroupsAndUsers";
        internal const string ModifyUser = "modifyUser";
        internal const string ModifyUserGroups = "modifyUserGroups";
        internal const string CreateUser = "createUser";
        internal const string DeleteUser = "deleteUser";
        internal const string ResetUser = "resetUser";
        internal const string DeleteGroup = "deleteGroup";
        internal const string CreateGroup = "createGroup";
        /// <summary>
        /// Unlike the command names above, these are not commands: modifyUserGroups gets one of
        /// these child elements per group, with the group name as its text.
        /// </summary>
        internal const string AddedGroups = "addedGroups";
        internal const string RemovedGroups = "removedGroups";
        internal const string SendTOTPemail = "sendTOTPemail";
        internal const string AdminResponse = "AdminResponse";
        internal const string Group = "Group";
        /// <summary>
        /// Differs from Group only in its first letter, so the two names select different elements.
        /// </summary>
        internal const string GroupNested = "group";
        internal const string Groups = "groups";
        internal const string User = "User";
        /// <summary>
        /// Lower-case user is the child element written inside createUser and modifyUser, with
        /// every user field as an attribute; User above is a separate name.
        /// </summary>
        internal const string UserNested = "user";

        internal const string GroupPermissions = "GroupPermissions";
        internal const string Permissions = "permissions";

        /// <summary>
        /// Element names of the WebDAV search request grammar.
        /// </summary>
        internal const string Searchrequest = "searchrequest";
        internal const string Basicsearch = "basicsearch";
        internal const string Select = "select";
        internal const string From = "from";
        internal const string Scope = "scope";
        internal const string Href = "href";
        internal const string Depth = "depth";
        internal const string Or = "or";
        internal const string And = "and";
        internal const string Where = "where";
        internal const string TypedLiteral = "typed-literal";
        internal const string OrderBy = "orderby";
        internal const string Order = "order";
        internal const string Ascending = "ascending";
        internal const string Descending = "descending";
        /// <summary>
        /// limit wraps nresults, which carries the maximum number of results a search returns, per
        /// the WebDAV search grammar.
        /// </summary>
        internal const string Limit = "limit";
        internal const string NResults = "nresults";
        internal const string IsCollection = "is-collection";
        internal const string Not = "not";
        /// <summary>
        /// Comparison operators of the where clause: gte and lte include the bound, gt and lt
        /// exclude it, and eq tests equality.
        /// </summary>
        internal const string Gte = "gte";
        internal const string Lte = "lte";
        internal const string Gt = "gt";
        internal const string Lt = "lt";
        internal const string Eq = "eq";
        internal const string Contains = "contains";
        internal const string Like = "like";

        internal const string Runreport = "runreport";
        internal const string Parameters = "parameters";
        internal const string Parameter = "parameter";
        internal const string Property = "property";
        internal const string Columnlist = "columnlist";
        internal const string Metataglist = "metataglist";
        internal const string Metatag = "metatag";

        internal const string Share = "share";
        internal const string Shares = "shares";

        /// <summary>
        /// prop, response and status are standard WebDAV multistatus element names.
        /// </summary>
        internal const string Prop = "prop";
        internal const string Response = "response";
        internal const string Status = "status";

        internal const string Column = "column";
        internal const string Row = "row";

        internal const string Document = "document";

        /// <summary>
        /// version-control is hyphenated, following the element name of the WebDAV versioning
        /// extension.
        /// </summary>
        internal const string VersionControl = "version-control";
        internal const string Version = "version";
    }
}

/*
 * XML attribute names for the server's admin commands and responses, kept together so that
 * UserManagementHelper and any readers use identical spellings. XML matches names
 * case-sensitively, so each string must stay exactly as written, and the C# constant name does not
 * always equal the XML name.
 */
namespace BrasaRio.WebDavClient.Constants
{
    internal static class Attributes
    {
        internal const string Ok = "ok";
        internal const string IsAdmin = "isAdmin";
        internal const string IsProtected = "isProtected";
        internal const string Name = "name";
        internal const string AllowSharing = "allowSharing";
        internal const string Authentication = "authentication";
        /// <summary>
        /// The constant named Email writes the attribute emailAddress.
        /// </summary>
        internal const string Email = "emailAddress";
        /// <summary>
        /// WriteUser sends a user's folder under NewFolder ("newFolder") further down, not under
        /// this name.
        /// </summary>
        internal const string Folder = "folder";
        internal const string FullName = "fullName";
        internal const string Inactive = "inactive";
        internal const string TotpEnabled = "totpEnabled";
        internal const string TotpSecret = "totpSecret";
        internal const string Level = "level";
        internal const string Login = "login";
        internal const string Named = "named";
        internal const string Password = "password";
        internal const string Restrictions = "restrictions";
        /// <summary>
        /// Written on the modify-user command element, beside the login inside the nested user
        /// element.
        /// </summary>
        internal const string OriginalLogin = "originalLogin";
        internal const string NewFolder = "newFolder";
        internal const string Inherited = "inherited";
        internal const string Read = "read";
        internal const string Remove = "remove";
        internal const string Write = "write";
        internal const string Admin = "admin";
        internal const string Caseless = "caseless";
        internal const string Type = "type";
        internal const string Tag = "tag";
        internal const string Mandatory = "mandatory";
        internal const string Add = "add";
        internal const string Expires = "expires";
        /// <summary>
        /// Hyphenated, unlike the camel-case names around it.
        /// </summary>
        internal const string HasPassword = "has-password";
        internal const string Hash = "hash";
        internal const string History = "history";
        internal const string Path = "path";
        internal const string Recipient = "recipient";
        internal const string Title = "title";
        internal const string Update = "update";
        internal const string Url = "url";
        /// <summary>
        /// User, UserName, GroupName and ParentGroup are the names UserManagementHelper puts on
        /// command elements; User names the target of the modify-groups command.
        /// </summary>
        internal const string User = "user";
        internal const string UserName = "userName";
        internal const string GroupName = "groupName";
        internal const string ParentGroup = "parentGroup";
        internal const string Id = "id";
        internal const string Value = "value";
        internal const string Nonce = "nonce";
        internal const string Xmlns = "xmlns";
        internal const string Version = "version";
        internal const string Ports = "ports";
        internal const string Others = "others";
        internal const string NamedLevel2Users = "namedLevel2Users";
        internal const string NamedFullUsers = "namedFullUsers";
        internal const string MaximumDocuments = "maximumDocuments";
        internal const string MaximumDiskSpace = "maximumDiskSpace";
        internal const string Key = "key";
        internal const string FloatingLevel2Users = "floatingLevel2Users";
        internal const string FloatingFullUsers = "floatingFullUsers";
        internal const string ExpiryDate = "expiryDate";
        internal const string BrasarioSerialNumber = "brasarioSerialNumber";
        internal const string ComputerSerialNumber = "computerSerialNumber";
        internal const string Application = "application";
        /// <summary>
        /// Starts with a capital letter, unlike the other names; changing its case would change the
        /// XML name it matches.
        /// </summary>
        internal const string Message = "Message";
        internal const string Reason = "reason";
        internal const string Success = "success";
        /// <summary>
        /// The three period names are all lowercase, with no camel case.
        /// </summary>
        internal const string PerDay = "perday";
        internal const string PerWeek = "perweek";
        internal const string PerMonth = "permonth";
    }
}

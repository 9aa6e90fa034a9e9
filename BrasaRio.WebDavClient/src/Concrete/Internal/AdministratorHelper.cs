/*
 * Builds the XML bodies of the permission commands and reads the server's admin answers into
 * result objects. Both Parse methods go through GetCommand, which parses the whole answer and
 * picks one command element under the AdminResponse root. A null from it marks the result failed
 * and leaves its lists as they were. The Create methods write a bare fragment for a caller to
 * send: the admin command element wrapping one inner command. Booleans are written with
 * BoolToString and read with GetBoolAttributeValue, both inherited from XmlHelper.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using BrasaRio.WebDavClient.Constants;
using BrasaRio.WebDavClient.Models;
using BrasaRio.WebDavClient.Models.Administration.Users;
using BrasaRio.WebDavClient.Models.ErrorCodes;

namespace BrasaRio.WebDavClient.Concrete.Internal
{
    // Admin requests (method ADMIN on "/") for users, groups and permissions, and the parsing of
    // their answers: a command element without ok="1" fails with ResponseIsNotOk.
    public class AdministratorHelper : XmlHelper
    {
        /// <summary>
        /// Fills Groups and Users from the direct children of the command element, in answer order.
        /// Absent string attributes come back as null. Level and Authentication are cast from
        /// GetIntAttributeValue, so a missing or non-numeric attribute gives the enum value 0.
        /// </summary>
        internal void ParseUserAndGroupsResponseToResult(string xmlResponseString, UsersAndGroupsResult result)
        {
            // XDocument.Parse throws XmlException on a body that is not well-formed XML, and
            // nothing here catches it, so it reaches the caller.
            var command = GetCommand(xmlResponseString, Elements.GetGroupsAndUsers);
            if (command == null)
            {
                // Groups and Users are left untouched on this path, so they keep whatever the
                // result already held.
                result.Success = false;
                result.ErrorCode = UsersAndGroupsErrorCode.ResponseIsNotOk;
                return;
            }

            result.Groups = command.Elements(Elements.Group)
                .Select(g => new Group
                {
                    Name = g.Attribute(Attributes.Name)?.Value,
                    IsAdmin = GetBoolAttributeValue(g, Attributes.IsAdmin),
                    IsProtected = GetBoolAttributeValue(g, Attributes.IsProtected)
                })
                .ToList();
            // Membership comes from the name attribute of each nested group inside the user's
            // Groups element. A user without that element gets an empty list, and a nested group
            // without a name adds a null entry.
            result.Users = command.Elements(Elements.User)
                .Select(u => new User
                {
                    Login = u.Attribute(Attributes.Login)?.Value,
                    FullName = u.Attribute(Attributes.FullName)?.Value,
                    Email = u.Attribute(Attributes.Email)?.Value,
                    Folder = u.Attribute(Attributes.Folder)?.Value,
                    Inactive = GetBoolAttributeValue(u, Attributes.Inactive),
                    TotpEnabled = GetBoolAttributeValue(u, Attributes.TotpEnabled),
                    IsNamed = GetBoolAttributeValue(u, Attributes.Named),
                    AllowSharing = GetBoolAttributeValue(u, Attributes.AllowSharing),
                    Restrictions = u.Attribute(Attributes.Restrictions)?.Value,
                    Level = (Level)GetIntAttributeValue(u, Attributes.Level),
                    Authentication = (Authentication)GetIntAttributeValue(u, Attributes.Authentication),
                    Groups = u.Elements(Elements.Groups).Elements(Elements.GroupNested)
                        .Select(g => g.Attribute(Attributes.Name)?.Value)
                        .ToList()
                })
                .ToList();
        }

        /// <summary>
        /// Produces the admin command element holding one get-permissions element with the given
        /// path as an attribute; XmlWriter escapes the value, so &amp; is written as &amp;amp;.
        /// </summary>
        internal string CreateGetPermissionsQuery(string path)
        {
            var stringBuilder = new StringBuilder();
            // Fragment conformance with no declaration yields the bare elements with no <?xml
            // ...?> prolog. Disposing the writer at the end of the using block flushes it into the
            // StringBuilder, which is why ToString runs after the block.
            using (var xmlWriter = XmlWriter.Create(stringBuilder, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment }))
            {
                xmlWriter.WriteStartElement(Elements.BrasarioAdminCommand);
                xmlWriter.WriteStartElement(Elements.GetPermissions);
                xmlWriter.WriteAttributeString(Attributes.Path, path);
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Writes one Permissions element per entry, with each flag as its own attribute: Delete
        /// goes to Remove and Administer to Admin. For example, Read | Write gives read and write
        /// true and the other three false. An empty list gives an empty GroupPermissions element,
        /// and a null list throws at the foreach.
        /// </summary>
        internal string CreateSetPermissionsQuery(string path, List<GroupPermission> permissions)
        {
            var stringBuilder = new StringBuilder();
            using (var xmlWriter = XmlWriter.Create(stringBuilder, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment }))
            {
                xmlWriter.WriteStartElement(Elements.BrasarioAdminCommand);
                xmlWriter.WriteStartElement(Elements.SetPermissions);
                xmlWriter.WriteAttributeString(Attributes.Path, path);
                xmlWriter.WriteStartElement(Elements.GroupPermissions);
                foreach (var permission in permissions)
                {
                    xmlWriter.WriteStartElement(Elements.Permissions);
                    xmlWriter.WriteAttributeString(Attributes.Name, permission.GroupName);
                    xmlWriter.WriteAttributeString(Attributes.IsAdmin, BoolToString(permission.IsAdmin));
                    xmlWriter.WriteAttributeString(Attributes.Read, BoolToString(permission.Permissions.HasFlag(Permissions.Read)));
                    xmlWriter.WriteAttributeString(Attributes.Write, BoolToString(permission.Permissions.HasFlag(Permissions.Write)));
                    xmlWriter.WriteAttributeString(Attributes.Remove, BoolToString(permission.Permissions.HasFlag(Permissions.Delete)));
                    xmlWriter.WriteAttributeString(Attributes.Admin, BoolToString(permission.Permissions.HasFlag(Permissions.Administer)));
                    xmlWriter.WriteAttributeString(Attributes.Inherited, BoolToString(permission.Permissions.HasFlag(Permissions.Inherited)));
                    xmlWriter.WriteEndElement();
                }
                // These three closes end GroupPermissions, SetPermissions and the admin command
                // element, in that order.
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Reverses CreateSetPermissionsQuery. Each attribute that reads as true ORs its flag in,
        /// so an entry with only read and write true becomes Read | Write. On failure
        /// GroupPermissions keeps its current value.
        /// </summary>
        internal void ParsePermissionsToResult(string xmlResponseString, GetPermissionsResult result)
        {
            var command = GetCommand(xmlResponseString, Elements.GetPermissions);
            if (command == null)
            {
                result.Success = false;
                result.ErrorCode = PermissionsErrorCode.ResponseIsNotOk;
                return;
            }

            result.GroupPermissions = command.Elements(Elements.GroupPermissions).Elements(Elements.Permissions)
                .Select(p => new GroupPermission
                {
                    GroupName = p.Attribute(Attributes.Name)?.Value,
                    IsAdmin = GetBoolAttributeValue(p, Attributes.IsAdmin),
                    Permissions = (GetBoolAttributeValue(p, Attributes.Read) ? Permissions.Read : Permissions.NoAccess)
                        | (GetBoolAttributeValue(p, Attributes.Write) ? Permissions.Write : Permissions.NoAccess)
                        | (GetBoolAttributeValue(p, Attributes.Remove) ? Permissions.Delete : Permissions.NoAccess)
                        | (GetBoolAttributeValue(p, Attributes.Admin) ? Permissions.Administer : Permissions.NoAccess)
                        | (GetBoolAttributeValue(p, Attributes.Inherited) ? Permissions.Inherited : Permissions.NoAccess)
                })
                .ToList();
        }

        /// <summary>
        /// The command element of the answer, or null when it is missing or not ok.
        /// </summary>
        private XElement GetCommand(string xmlResponseString, string commandName)
        {
            // String names convert to XNames with no namespace, so the root and command must be
            // unqualified. Any other root, or a missing command, leaves command null before the ok
            // check.
            var command = XDocument.Parse(xmlResponseString).Element(Elements.AdminResponse)?.Element(commandName);
            return GetBoolAttributeValue(command, Attributes.Ok) ? command : null;
        }

        /// <summary>
        /// int.TryParse sets value to 0 when it fails, so a missing, empty, non-numeric or
        /// out-of-range attribute returns 0; for example "7" gives 7 and "abc" gives 0.
        /// </summary>
        private int GetIntAttributeValue(XElement element, string attributeName)
        {
            int.TryParse(element.Attribute(attributeName)?.Value, out var value);
            return value;
        }
    }
}

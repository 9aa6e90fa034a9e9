/*
 * Builds the XML command bodies for user and group administration and returns them as strings.
 * Each Create…Query method writes through its own XmlWriter into a StringBuilder, with no XML
 * declaration and fragment conformance, placing one command element inside the outer admin command
 * element. User fields come from UserInformation through the shared WriteUser. Flags go through
 * the inherited BoolToString, so true becomes "1" and false "0". Attribute names come from the
 * Attributes constants.
 */
using BrasaRio.WebDavClient.Models.Administration.Users;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace BrasaRio.WebDavClient.Concrete.Internal
{
    /// <summary>
    /// Holds no state of its own, so one instance can build any number of queries in any order.
    /// </summary>
    public class UserManagementHelper : XmlHelper
    {
        /// <summary>
        /// Yields the outer command element holding one empty inner command element, with no
        /// attributes or text.
        /// </summary>
        internal string CreateGroupsAndUsersQuery()
        {
            var stringBuilder = new StringBuilder();
            // The writer may buffer, so the text is complete only after disposal flushes it; that
            // is why ToString runs after the using block.
            using (var xmlWriter = XmlWriter.Create(stringBuilder, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment }))
            {
                xmlWriter.WriteStartElement(WebDavClient.Constants.Elements.BrasarioAdminCommand);
                xmlWriter.WriteStartElement(WebDavClient.Constants.Elements.GetGroupsAndUsers);
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// originalLogin goes on the command element itself, while the possibly different new Login
        /// goes inside the nested user element.
        /// </summary>
        internal string CreateModifyUserQuery(string originalLogin, UserInformation user)
        {
            var stringBuilder = new StringBuilder();
            using (var xmlWriter = XmlWriter.Create(stringBuilder, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment }))
            {
                xmlWriter.WriteStartElement(WebDavClient.Constants.Elements.BrasarioAdminCommand);
                xmlWriter.WriteStartElement(WebDavClient.Constants.Elements.ModifyUser);
                xmlWriter.WriteAttributeString(WebDavClient.Constants.Attributes.OriginalLogin, originalLogin);
                WriteUser(xmlWriter, user);
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Identifies the user only through the userName attribute; no other user data is written.
        /// </summary>
        internal string CreateSendTOTPemailQuery(string userName)
        {
            var stringBuilder = new StringBuilder();
            using (var xmlWriter = XmlWriter.Create(stringBuilder, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment }))
            {
                xmlWriter.WriteStartElement(WebDavClient.Constants.Elements.BrasarioAdminCommand);
                xmlWriter.WriteStartElement(WebDavClient.Constants.Elements.SendTOTPemail);
                xmlWriter.WriteAttributeString(WebDavClient.Constants.Attributes.UserName, userName);
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Same shape as the modify command, but it carries parentGroup instead of originalLogin,
        /// and parentGroup is written even when empty, unlike in CreateCreateGroupQuery.
        /// </summary>
        internal string CreateCreateUserQuery(string parentGroup, UserInformation user)
        {
            var stringBuilder = new StringBuilder();
            using (var xmlWriter = XmlWriter.Create(stringBuilder, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment }))
            {
                xmlWriter.WriteStartElement(WebDavClient.Constants.Elements.BrasarioAdminCommand);
                xmlWriter.WriteStartElement(WebDavClient.Constants.Elements.CreateUser);
                xmlWriter.WriteAttributeString(WebDavClient.Constants.Attributes.ParentGroup, parentGroup);
                WriteUser(xmlWriter, user);
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndElement();
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Writes one nested user element with thirteen attributes in a fixed order. The folder
        /// goes out under newFolder, not folder. Inactive, TotpEnabled, IsNamed and AllowSharing
        /// become "1" or "0". Level and Authentication are cast to int and written as numbers, so a
        /// Level whose underlying value is 2 gives "2". Password and TOTP secret are written as
        /// given.
        /// </summary>
        private void WriteUser(XmlWriter xmlWriter, UserInformation user)
        {
            xmlWriter.WriteStartElement(WebDavClient.Constants.Elements.UserNested);
            xmlWriter.WriteAttributeString(WebDavClient.Constants.Attributes.Password, user.Password);
            xmlWriter.WriteAttributeString(WebDavClient.Constants.Attributes.FullName, user.FullName);
            xmlWriter.WriteAttributeString(WebDavClient.Constants.Attributes.Login, user.Login);
            xmlWriter.WriteAttributeString(WebDavClient.Constants.Attributes.Email, user.Email);
            xmlWriter.WriteAttributeString(WebDavClient.Constants.Attributes.NewFolder, user.Folder);
            xmlWriter.WriteAttributeString(WebDavClient.Constants.Attributes.Inactive, BoolToString(user.Inactive));
            xmlWriter.WriteAttributeString(WebDavClient.Constants.Attributes.TotpEnabled, BoolToString(user.TotpEnabled));
            xmlWriter.WriteAttributeString(WebDavClient.Constants.Attributes.TotpSecret, user.TotpSecret);
            xmlWriter.WriteAttributeString(WebDavClient.Constants.Attributes.Named, BoolToString(user.IsNamed));
            xmlWriter.WriteAttributeString(WebDavClient.Constants.Attributes.AllowSharing, BoolToString(user.AllowSharing));
            xmlWriter.WriteAttributeString(WebDavClient.Constants.Attributes.Restrictions, user.Restrictions);
            xmlWriter.WriteAttributeString(WebDavClient.Constants.Attributes.Level, ((int)user.Level).ToString());
            xmlWriter.WriteAttributeString(WebDavClient.Constants.Attributes.Authentication, ((int)user.Authentication).ToString());
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Only the inner element is ended explicitly; disposing the writer closes the outer
        /// command element, so the returned text still contains both.
        /// </summary>
        internal string CreateDeleteUserQuery(string user)
        {
            var stringBuilder = new StringBuilder();
            using (var xmlWriter = XmlWriter.Create(stringBuilder, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment }))
            {
                xmlWriter.WriteStartElement(WebDavClient.Constants.Elements.BrasarioAdminCommand);
                xmlWriter.WriteStartElement(WebDavClient.Constants.Elements.DeleteUser);
                xmlWriter.WriteAttributeString(WebDavClient.Constants.Attributes.UserName, user);
                xmlWriter.WriteEndElement();
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Same layout as CreateDeleteUserQuery, differing only in the inner command element.
        /// </summary>
        internal string CreateResetUserQuery(string user)
        {
            var stringBuilder = new StringBuilder();
            using (var xmlWriter = XmlWriter.Create(stringBuilder, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment }))
            {
                xmlWriter.WriteStartElement(WebDavClient.Constants.Elements.BrasarioAdminCommand);
                xmlWriter.WriteStartElement(WebDavClient.Constants.Elements.ResetUser);
                xmlWriter.WriteAttributeString(WebDavClient.Constants.Attributes.UserName, user);
                xmlWriter.WriteEndElement();
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Example: user "u1" with added ["a","b"] and removed null gives a user attribute of u1,
        /// then two added-group child elements with texts a and b, and no removed ones.
        /// </summary>
        internal string CreateModifyUserGroupsQuery(string user, List<string> addedGroups, List<string> removedGroups)
        {
            var stringBuilder = new StringBuilder();
            using (var xmlWriter = XmlWriter.Create(stringBuilder, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment }))
            {
                xmlWriter.WriteStartElement(WebDavClient.Constants.Elements.BrasarioAdminCommand);
                xmlWriter.WriteStartElement(WebDavClient.Constants.Elements.ModifyUserGroups);
                xmlWriter.WriteAttributeString(WebDavClient.Constants.Attributes.User, user);
                // A null list is skipped and an empty one writes nothing. Each entry becomes its
                // own child element whose text is the group name, and added entries come before
                // removed ones.
                if (addedGroups != null)
                    foreach (var group in addedGroups)
                        xmlWriter.WriteElementString(WebDavClient.Constants.Elements.AddedGroups, group);
                if (removedGroups != null)
                    foreach (var group in removedGroups)
                        xmlWriter.WriteElementString(WebDavClient.Constants.Elements.RemovedGroups, group);
                xmlWriter.WriteEndElement();
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// The group is named through groupName, and as in the user deletions the outer element is
        /// closed when the writer is disposed.
        /// </summary>
        internal string CreateDeleteGroupQuery(string group)
        {
            var stringBuilder = new StringBuilder();
            using (var xmlWriter = XmlWriter.Create(stringBuilder, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment }))
            {
                xmlWriter.WriteStartElement(WebDavClient.Constants.Elements.BrasarioAdminCommand);
                xmlWriter.WriteStartElement(WebDavClient.Constants.Elements.DeleteGroup);
                xmlWriter.WriteAttributeString(WebDavClient.Constants.Attributes.GroupName, group);
                xmlWriter.WriteEndElement();
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// groupName is always written; parentGroup is left out entirely when null or empty rather
        /// than sent as a blank attribute.
        /// </summary>
        internal string CreateCreateGroupQuery(string @group, string parentGroup)
        {
            var stringBuilder = new StringBuilder();
            using (XmlWriter xmlWriter = XmlWriter.Create(stringBuilder, new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment }))
            {
                xmlWriter.WriteStartElement(WebDavClient.Constants.Elements.BrasarioAdminCommand);
                xmlWriter.WriteStartElement(WebDavClient.Constants.Elements.CreateGroup);
                xmlWriter.WriteAttributeString(WebDavClient.Constants.Attributes.GroupName, @group);
                if (!string.IsNullOrEmpty(parentGroup))
                    xmlWriter.WriteAttributeString(WebDavClient.Constants.Attributes.ParentGroup, parentGroup);
                xmlWriter.WriteEndElement();
            }
            return stringBuilder.ToString();
        }
    }
}

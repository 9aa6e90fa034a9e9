/*
 * Holds string constants for tag definitions and server properties, grouped in nested static
 * classes: element and attribute names, property names under the DAV, DMUSER and BRASARIO
 * prefixes, and two ordered column lists. The column classes alias the Dav and BrasaRio ids, so
 * changing an id constant changes every column constant built on it. Because these are const,
 * their values are copied into the code that uses them when that code is compiled, so dependent
 * code must be rebuilt to see a change.
 */
using System.Collections.Generic;
using System.Linq;

namespace BrasaRio.Services.Constants
{
    /// <summary>
    /// Names of elements and attributes read from tag definitions, plus server property names in
    /// two forms: a bare local name and an id that carries a namespace prefix such as "DAV:" or
    /// "BRASARIO:".
    /// </summary>
    public static class Tags
    {
        /// <summary>
        /// Unlike the lowercase element names below, this one uses underscores and capitals.
        /// </summary>
        public const string TemplateName = "Template_Name";

        /// <summary>
        /// This text is also the value of Attributes.Group, so "group" can be either an element or
        /// an attribute depending on where it is read.
        /// </summary>
        public const string GroupElementName = "group";

        /// <summary>
        /// The tag element is "metatag", while Attributes.Tag is a separate "tag" attribute.
        /// </summary>
        public const string TagElementName = "metatag";

        public const string TypeDefinitionElementName = "typedef";

        public const string PicklistElementName = "picklist";

        public const string ValueElementName = "value";
        /// <summary>
        /// Default folder listing columns as full ids; each constant aliases a Dav id rather than
        /// repeating its text.
        /// </summary>
        public static class DefaultColumnsWithNamespaces
        {
            /// <summary>
            /// DisplaName is spelled this way in both column classes, and callers must use that
            /// spelling.
            /// </summary>
            public const string DisplaName = Dav.DisplayNameId;

            public const string GetContentLength = Dav.ContentLengthId;

            public const string GetLastModified = Dav.LastModifiedDateId;

            public const string CreatorDisplayName = Dav.CreatorDisplayNameId;

            public const string Comment = Dav.CommentId;

            /// <summary>
            /// Five ids in this order: display name, content length, last modified, creator,
            /// comment.
            /// </summary>
            public static List<string> All = new List<string>
            {
                DisplaName, GetContentLength, GetLastModified, CreatorDisplayName, Comment
            };
        }

        /// <summary>
        /// Search result columns: the folder ids plus VersionName. Inside Tags, the name BrasaRio
        /// finds the nested class before the BrasaRio namespace, which is how GetLastModified below
        /// resolves; reaching the namespace from here would need global::.
        /// </summary>
        public static class DefaultSearchColumnsWithNamespaces
        {
            public const string DisplaName = Dav.DisplayNameId;

            public const string VersionName = Dav.VersionNameId;

            public const string GetContentLength = Dav.ContentLengthId;

            /// <summary>
            /// Unlike the folder columns, this points at the BRASARIO file-modified property, not
            /// DAV getlastmodified, so the two column sets can show different dates.
            /// </summary>
            public const string GetLastModified = BrasaRio.FileModifiedId;

            public const string CreatorDisplayName = Dav.CreatorDisplayNameId;

            public const string Comment = Dav.CommentId;

            /// <summary>
            /// Six ids in this order, with VersionName second, after the display name.
            /// </summary>
            public static List<string> All = new List<string>
            {
                DisplaName, VersionName, GetContentLength, GetLastModified, CreatorDisplayName, Comment
            };
        }

        /// <summary>
        /// DisplayName here and Dav.DisplayName are both "displayname", so the same text serves as
        /// an attribute name and as a bare property name.
        /// </summary>
        public static class Attributes

        {
            public const string Group = "group";

            public const string ParentGroups = "parentgroups";

            public const string DisplayName = "displayname";

            public const string Sequence = "sequence";

            public const string FolderMetatag = "foldermetatag";

            public const string Name = "name";

            public const string Default = "default";

            public const string Tag = "tag";

            public const string Viewable = "viewable";

            public const string Editable = "editable";

            public const string Queryable = "queryable";

            public const string DisplayColumn = "displaycolumn";

            public const string Type = "type";

            public const string Tooltip = "tooltip";

            public const string NumberOfLines = "numberoflines";

            public const string Regex = "regex";

            public const string RealValue = "realvalue";

            public const string Allow = "allow";

            public const string Icon = "icon";

            public const string Occurrence = "occurrence";

            public const string Min = "min";

            public const string Max = "max";

            public const string Resolution = "resolution";
        }

        /// <summary>
        /// Bare DAV property names come first, then the same names with the prefix.
        /// </summary>
        public static class Dav
        {
            public const string CreationDate = "creationdate";

            public const string CurrentUserPrivilegeSet = "current-user-privilege-set";

            public const string DisplayName = "displayname";

            public const string LastModifiedDate = "getlastmodified";

            public const string ContentLength = "getcontentlength";

            public const string ResourceType = "resourcetype";

            public const string CreatorDisplayName = "creator-displayname";

            public const string CheckedOut = "checked-out";
            
            public const string VersionName = "version-name";

            public const string Comment = "comment";

            /// <summary>
            /// Each Id is "DAV:" followed by its bare name; for example, "DAV:" + "comment" gives
            /// CommentId, "DAV:comment".
            /// </summary>
            public const string CreationDateId = "DAV:creationdate";

            public const string CurrentUserPrivilegeSetId = "DAV:current-user-privilege-set";

            public const string DisplayNameId = "DAV:displayname";

            public const string LastModifiedDateId = "DAV:getlastmodified";

            public const string ContentLengthId = "DAV:getcontentlength";

            public const string ResourceTypeId = "DAV:resourcetype";

            public const string CreatorDisplayNameId = "DAV:creator-displayname";

            public const string CheckedOutId = "DAV:checked-out";

            /// <summary>
            /// Holds the same value as LastModifiedDateId, "DAV:getlastmodified", so a comparison
            /// against either matches the same property.
            /// </summary>
            public const string GetLastModifiedId = "DAV:getlastmodified";

            /// <summary>
            /// CheckedInUserId has no bare-name partner in this class.
            /// </summary>
            public const string CheckedInUserId = "DAV:checked-in-user";

            public const string VersionNameId = "DAV:version-name";

            public const string CommentId = "DAV:comment";
        }

        /// <summary>
        /// Colour properties under the "DMUSER:" prefix, again as bare name and id pairs, with
        /// capitalised names unlike the lowercase DAV ones.
        /// </summary>
        public static class DmUser
        {
            public const string BackgroundColour = "BackgroundColour";

            public const string ForegroundColour = "ForegroundColour";

            public const string ForegroundColourId = "DMUSER:ForegroundColour";

            public const string BackgroundColourId = "DMUSER:BackgroundColour";
        }

        /// <summary>
        /// Server-specific properties. Most are a bare name plus a "BRASARIO:" id. FolderId,
        /// DocumentId and the two "email:" entries have no such pair, and the email ones already
        /// carry their own prefix.
        /// </summary>
        public static class BrasaRio
        {
            public const string AdminFolder = "admin-folder";

            public const string FileMetaTags = "filemetatags";

            public const string FolderMetatagOrder = "folder-meta-tag-order";

            public const string ViewColumns = "viewcolumns";

            public const string CheckedOutUser = "checked-out-user";

            public const string Checksum = "checksum";

            /// <summary>
            /// EmailNotification keeps its capitals, and its id is "BRASARIO:EmailNotification".
            /// </summary>
            public const string EmailNotification = "EmailNotification";

            public const string CompositeFileType = "composite-file-type";

            public const string FileModified = "file-modified";

            public const string FileCreated = "file-created";

            /// <summary>
            /// PrefferedTemplate is the member's spelling, while its value reads
            /// "preferred-template".
            /// </summary>
            public const string PrefferedTemplate = "preferred-template";

            public const string MandatoryTemplate = "mandatory-template";

            public const string ContentSearch = "content-search";

            /// <summary>
            /// Each id is "BRASARIO:" plus the bare name; for example, "BRASARIO:" +
            /// "file-modified" gives FileModifiedId, which the search column set uses.
            /// </summary>
            public const string AdminFolderId = "BRASARIO:admin-folder";

            public const string FileMetaTagsId = "BRASARIO:filemetatags";

            public const string FolderMetatagOrderId = "BRASARIO:folder-meta-tag-order";

            public const string ViewColumnsId = "BRASARIO:viewcolumns";

            public const string CheckedOutUserId = "BRASARIO:checked-out-user";

            public const string EmailNotificationId = "BRASARIO:EmailNotification";

            public const string CompositeFileTypeId = "BRASARIO:composite-file-type";

            public const string FileModifiedId = "BRASARIO:file-modified";

            public const string FileCreatedId = "BRASARIO:file-created";

            public const string ChecksumId = "BRASARIO:checksum";

            public const string PrefferedTemplateId = "BRASARIO:preferred-template";

            public const string MandatoryTemplateId = "BRASARIO:mandatory-template";

            public const string ContentSearchId = "BRASARIO:content-search";

            public const string FolderId = "folderid";

            public const string DocumentId = "documentid";

            /// <summary>
            /// The colon sits inside the value, so splitting "email:Attachment-Count" at its first
            /// colon gives "email" as the prefix and "Attachment-Count" as the name.
            /// </summary>
            public const string AttachmentCount = "email:Attachment-Count";

            public const string AttachmentName = "email:Attachment-Name";
        }
    }
}

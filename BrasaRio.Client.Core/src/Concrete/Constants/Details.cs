/*
 * Names the property keys that the server returns for the file and folder detail panel, and groups
 * them into ordered lists. Most file keys carry a "DAV:" or "BRASARIO:" prefix, the same strings
 * as the prefix constants. Mail keys are bare header names, apart from the two "email:" attachment
 * keys. EmailPrimaryInfoIds is made of the ten mail header keys followed by NonEmailPrimaryInfoIds
 * without DisplayNameId: 10 + 12 = 22 entries. FolderAllIds takes its keys from
 * DetailsProperties.Folder rather than from this class.
 */
using System.Collections.Generic;
using BrasaRio.Services.Constants;

namespace BrasaRio.Client.Core.Concrete.Constants
{
    /// <summary>
    /// IDs for Details properties on the file/folder detail panel as returned by
    /// the server.
    /// </summary>
    static class Details
    {
        /// <summary>
        /// These ids are matched as complete strings, prefix included, such as "DAV:displayname".
        /// </summary>
        internal const string DisplayNameId = "DAV:displayname";
        internal const string DocumentIdId = "BRASARIO:documentid";
        internal const string VersionNameId = "DAV:version-name";
        internal const string CreationDateId = "DAV:creationdate";
        internal const string CreatorDisplayNameId = "DAV:creator-displayname";
        internal const string GetLastModifiedId = "DAV:getlastmodified";
        internal const string CheckedInUserId = "DAV:checked-in-user";
        internal const string CheckedOutUserId = "BRASARIO:checked-out-user";
        internal const string CheckedOutDateId = "BRASARIO:checked-out-date";
        internal const string FileCreatedId = "BRASARIO:file-created";
        internal const string FileModifiedId = "BRASARIO:file-modified";
        internal const string ContentLengthId = "DAV:getcontentlength";
        internal const string CommentId = "DAV:comment";

        //E-mail / Extended Properties
        internal const string SubjectId = "Subject";
        /// <summary>
        /// Mail header ids have no namespace prefix.
        /// </summary>
        internal const string DateId = "Date";
        internal const string ToId = "To";
        internal const string FromId = "From";
        internal const string AttachmentCount = "email:Attachment-Count";
        internal const string AttachmentName = "email:Attachment-Name";
        internal const string CcId = "Cc";
        internal const string BccId = "Bcc";
        /// <summary>
        /// Both spellings are kept; they differ only in the case of "ID" versus "Id", and both
        /// appear in EmailPrimaryInfoIds.
        /// </summary>
        internal const string MessageId1Id = "Message-ID";
        internal const string MessageId2Id = "Message-Id";

        /// <summary>
        /// These prefix constants are public, while the individual ids above are internal.
        /// </summary>
        public const string BrasaRio = "BRASARIO:";
        public const string Dav = "DAV:";
        public const string DmUser = "DMUSER:";

        /// <summary>
        /// Eight keys, all of which also appear in NonEmailPrimaryInfoIds, which is the longer of
        /// the two lists.
        /// </summary>
        internal static List<string> KeyInfoIds = new List<string>
        {
            DisplayNameId,
            DocumentIdId,
            VersionNameId,
            CreationDateId,
            CreatorDisplayNameId,
            GetLastModifiedId,
            CheckedInUserId,
            CheckedOutUserId
        };

        /// <summary>
        /// Thirteen keys, starting with DisplayNameId; the lists are ordered by position, not by
        /// key.
        /// </summary>
        public static List<string> NonEmailPrimaryInfoIds = new List<string>
        {
            DisplayNameId,
            VersionNameId,
            CreationDateId,
            CreatorDisplayNameId,
            GetLastModifiedId,
            CheckedInUserId,
            CheckedOutUserId,
            CheckedOutDateId,
            DocumentIdId,
            FileCreatedId,
            FileModifiedId,
            ContentLengthId,
            CommentId
        };

        /// <summary>
        /// List of primary information to be displayed for 
        /// .msg email files.
        /// </summary>
        public static List<string> EmailPrimaryInfoIds = new List<string>
        {
            SubjectId,
            DateId,
            ToId,
            CcId,
            BccId,
            FromId,
            AttachmentCount,
            AttachmentName,
            MessageId1Id,
            MessageId2Id,
            VersionNameId,
            CreationDateId,
            CreatorDisplayNameId,
            GetLastModifiedId,
            CheckedInUserId,
            CheckedOutUserId,
            CheckedOutDateId,
            DocumentIdId,
            FileCreatedId,
            FileModifiedId,
            ContentLengthId,
            CommentId
        };

        /// <summary>
        /// Folder keys are used exactly as DetailsProperties.Folder names them,
        /// CreatoreDisplayNameId included.
        /// </summary>
        public static List<string> FolderAllIds = new List<string>
        {
            DetailsProperties.Folder.DisplayNameId,
            DetailsProperties.Folder.CreationDateId,
            DetailsProperties.Folder.CreatoreDisplayNameId,
            DetailsProperties.Folder.GetLastModifiedId,
            DetailsProperties.Folder.CheckedOutId,
            DetailsProperties.Folder.CheckedOutUserId,
            DetailsProperties.Folder.FolderMetatagOrderId,
            DetailsProperties.Folder.ViewColumnsId,
            DetailsProperties.Folder.FileMetaTagsId,
            DetailsProperties.Folder.TemplateNameId
        };

        /// <summary>
        /// List of server extended information metadata tags files that
        /// the client should recognize.
        /// 
        /// These are only the "approved" ones, however users can create their
        /// own.
        /// </summary>
        internal static List<string> ExtendedInfoFilePaths= new List<string>
        {
            "/BrasaRioConfig/MetaTags/_AVI.xml",
            "/BrasaRioConfig/MetaTags/_MailHeader.xml",
            "/BrasaRioConfig/MetaTags/_Office.xml",
            "/BrasaRioConfig/MetaTags/_PDF.xml",
            "/BrasaRioConfig/MetaTags/_zip.xml"
        };
    }
}

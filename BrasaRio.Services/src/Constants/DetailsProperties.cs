using System.Collections.Generic;

namespace BrasaRio.Services.Constants
{
    /// <summary>
    /// Property ids are stored as "namespace:name", so a DAV property "displayname" in namespace
    /// "DAV:" is looked up as "DAV:displayname". Ids without a colon, such as the email headers
    /// below, carry no namespace.
    /// </summary>
    public class DetailsProperties
    {
        internal const string DisplayNameId = "DAV:displayname";
        internal const string DocumentIdId = "BRASARIO:documentid";
        internal const string VersionNameId = "DAV:version-name";
        internal const string CreationDateId = "DAV:creationdate";
        internal const string CreatorDisplayNameId = "DAV:creator-displayname";
        internal const string GetLastModifiedId = "DAV:getlastmodified";
        /// <summary>
        /// The last-updated value is read from the DAV check-in property, not from a separate
        /// timestamp.
        /// </summary>
        internal const string GetLastUpdatedId = "DAV:checked-in";
        internal const string CheckedInUserId = "DAV:checked-in-user";
        /// <summary>
        /// The check-out user and date use the BRASARIO namespace, while the check-in user uses
        /// DAV; they must match the namespace the server returns or the lookup finds nothing.
        /// </summary>
        internal const string CheckedOutUserId = "BRASARIO:checked-out-user";
        internal const string CheckedOutDateId = "BRASARIO:checked-out-date";
        internal const string FileCreatedId = "BRASARIO:file-created";
        internal const string FileModifiedId = "BRASARIO:file-modified";
        internal const string ContentLengthId = "DAV:getcontentlength";
        internal const string CommentId = "DAV:comment";

        // For email
        internal const string SubjectId = "Subject";
        internal const string DateId = "Date";
        internal const string ToId = "To";
        internal const string FromId = "From";
        /// <summary>
        /// Both spellings of the message id header are listed because the ids are matched as exact
        /// strings, so "Message-ID" and "Message-Id" are different keys.
        /// </summary>
        internal const string AttachmentCount = "email:Attachment-Count";
        internal const string AttachmentName = "email:Attachment-Name";
        internal const string CcId = "Cc";
        internal const string BccId = "Bcc";
        /// <summary>
        /// Both spellings of the message id header are listed because the ids are matched as exact
        /// strings, so "Message-ID" and "Message-Id" are different keys.
        /// </summary>
        internal const string MessageId1Id = "Message-ID";
        internal const string MessageId2Id = "Message-Id";

        /// <summary>
        /// The primary info ids for non-emails
        /// </summary>
        public static List<string> NonEmailPrimaryInfoIds = new List<string>
        {
            DisplayNameId,
            DocumentIdId,
            VersionNameId,
            CreationDateId,
            CreatorDisplayNameId,
            GetLastModifiedId,
            GetLastUpdatedId,
            CheckedInUserId,
            CheckedOutUserId,
            CheckedOutDateId,
            FileCreatedId,
            FileModifiedId,
            ContentLengthId,
            CommentId
        };

        /// <summary>
        /// The primary info ids for emails
        /// </summary>
        public static List<string> EmailPrimaryInfoIds = new List<string>
        {
            SubjectId,
            DateId,
            ToId,
            FromId,
            AttachmentCount,
            AttachmentName,
            CcId,
            BccId,
            MessageId1Id,
            MessageId2Id
        };

        /// <summary>
        /// The extended file info file paths.
        /// </summary>
        internal static List<string> ExtendedInfoFilePaths = new List<string>
        {
            "/BrasaRioConfig/MetaTags/_AVI.xml",
            "/BrasaRioConfig/MetaTags/_MailHeader.xml",
            "/BrasaRioConfig/MetaTags/_Office.xml",
            "/BrasaRioConfig/MetaTags/_PDF.xml",
            "/BrasaRioConfig/MetaTags/_zip.xml",
            "/BrasaRioConfig/MetaTags/_CalendarReview.xml"
        };

        /// <summary>
        /// Folder specific information
        /// </summary>
        public static class Folder
        {
            /// <summary>
            /// The display name id
            /// </summary>
            public static string DisplayNameId => DetailsProperties.DisplayNameId;

            /// <summary>
            /// The folder metatag order id
            /// </summary>
            public static string FolderMetatagOrderId => "BRASARIO:folder-meta-tag-order";

            /// <summary>
            /// The view columns id
            /// </summary>
            public static string ViewColumnsId => "BRASARIO:viewcolumns";

            /// <summary>
            /// The file metatags id
            /// </summary>
            public static string FileMetaTagsId => "BRASARIO:filemetatags";

            /// <summary>
            /// The checked out id
            /// </summary>
            public static string CheckedOutId => CheckedOutDateId;

            /// <summary>
            /// The get last modified id
            /// </summary>
            public static string GetLastModifiedId => DetailsProperties.GetLastModifiedId;

            /// <summary>
            /// The checked out user id
            /// </summary>
            public static string CheckedOutUserId => DetailsProperties.CheckedOutUserId;

            /// <summary>
            /// The creation date id
            /// </summary>
            public static string CreationDateId => DetailsProperties.CreationDateId;

            /// <summary>
            /// The creatore display name id
            /// </summary>
            public static string CreatoreDisplayNameId => CreatorDisplayNameId;

            /// <summary>
            /// The template name id
            /// </summary>
            public static string TemplateNameId => "Template_Name";

            /// <summary>
            /// All ids
            /// </summary>
            public static List<string> AllIds = new List<string>
            {
                DisplayNameId, 
                CreationDateId, 
                CreatoreDisplayNameId, 
                FolderMetatagOrderId,
                ViewColumnsId, 
                FileMetaTagsId, 
                CheckedOutId, 
                CheckedOutUserId,
                GetLastModifiedId, 
                TemplateNameId
            };
        }
    }
}

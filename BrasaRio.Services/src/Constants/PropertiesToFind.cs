/*
 * Holds the ready-made property requests passed in lists to PropertyFind. Each pairs a server-side
 * property name with its namespace. AccessService uses DisplayName, AdminFolder and
 * CurrentUserPrivelege from this set.
 */
using BrasaRio.WebDavClient.Models;

namespace BrasaRio.Services.Constants
{
    /// <summary>
    /// Property requests for PROPFIND calls. Name and Namespace must join to the same
    /// "namespace:name" id used in DetailsProperties, for example "BRASARIO:" and "admin-folder"
    /// give "BRASARIO:admin-folder", which CanOpen tests for.
    /// </summary>
    internal static class PropertiesToFind
    {
        internal static PropertyToFind LastModified = new PropertyToFind { Name = "getlastmodified", Namespace = "DAV:" };
        internal static PropertyToFind ContentLength = new PropertyToFind { Name = "getcontentlength", Namespace = "DAV:" };
        /// <summary>
        /// CanOpen matches this against DetailsProperties.DisplayNameId, "DAV:displayname", and
        /// hides names starting with a dot.
        /// </summary>
        internal static PropertyToFind DisplayName = new PropertyToFind { Name = "displayname", Namespace = "DAV:" };
        /// <summary>
        /// The DAV "checked-out" property is requested here, while folder details read the BRASARIO
        /// check-out date instead.
        /// </summary>
        internal static PropertyToFind CheckedOut = new PropertyToFind { Name = "checked-out", Namespace = "DAV:" };
        internal static PropertyToFind CheckOutUserName = new PropertyToFind { Name = "checked-out-user", Namespace = "BRASARIO:" };
        /// <summary>
        /// CanOpen treats the mere return of this property as marking an admin folder, whatever its
        /// value.
        /// </summary>
        internal static PropertyToFind AdminFolder = new PropertyToFind { Name = "admin-folder", Namespace = "BRASARIO:" };
        internal static PropertyToFind Checksum = new PropertyToFind { Name = "checksum", Namespace = "BRASARIO:" };
        internal static PropertyToFind EmailNotification = new PropertyToFind { Name = "EmailNotification", Namespace = "BRASARIO:" };
	internal static PropertyToFind FileMetaTags = new PropertyToFind { Name = "filemetatags", Namespace = "BRASARIO:" };
        internal static PropertyToFind ViewColumns = new PropertyToFind { Name = "viewcolumns", Namespace = "BRASARIO:" };
        internal static PropertyToFind FileModified = new PropertyToFind { Name = "file-modified", Namespace = "BRASARIO:" };
        internal static PropertyToFind CompositeFileType = new PropertyToFind { Name = "composite-file-type", Namespace = "BRASARIO:" };
        internal static PropertyToFind FolderMetaTagOrder = new PropertyToFind { Name = "folder-meta-tag-order", Namespace = "BRASARIO:" };
        internal static PropertyToFind PreferredTemplate = new PropertyToFind { Name = "preferred-template", Namespace = "BRASARIO:" };
        internal static PropertyToFind MandatoryTemplate = new PropertyToFind { Name = "mandatory-template", Namespace = "BRASARIO:" };
        /// <summary>
        /// The Name strings here use the spelling "Colour" and a DMUSER namespace; the Name is what
        /// is sent, so the field names alone do not match the server.
        /// </summary>
        internal static PropertyToFind BackgroundColor = new PropertyToFind { Name = "BackgroundColour", Namespace = "DMUSER:" };
        internal static PropertyToFind ForegroundColor = new PropertyToFind { Name = "ForegroundColour", Namespace = "DMUSER:" };
        /// <summary>
        /// HasAccessTo requests this and passes the returned value to
        /// TagValueConverter.GetPermissions.
        /// </summary>
        internal static PropertyToFind CurrentUserPrivelege = new PropertyToFind { Name = "current-user-privilege-set", Namespace = "DAV:" };
        internal static PropertyToFind VersionNumber = new PropertyToFind { Name = "version-name", Namespace = "DAV:"};
        /// <summary>
        /// This is the only entry that sets no Namespace; the folder details id for it is likewise
        /// the bare "Template_Name".
        /// </summary>
        internal static PropertyToFind TemplateName = new PropertyToFind { Name = "Template_Name" };
	internal static PropertyToFind DocumentId = new PropertyToFind { Name = "documentid", Namespace = "BRASARIO:" };
	internal static PropertyToFind FolderId = new PropertyToFind { Name = "folderid", Namespace = "BRASARIO:" };
    }
}

namespace BrasaRio.Services.Constants
{
    /// <summary>
    /// Ids (namespace and name) of the server properties that carry structured values.
    /// </summary>
    internal static class TagIds
    {
        internal const string CurrentUserPrivilegeSet = Tags.Dav.CurrentUserPrivilegeSetId;
        internal const string ResourceType = Tags.Dav.ResourceTypeId;
        internal const string ViewColumns = Tags.BrasaRio.ViewColumnsId;
        internal const string FileMetatags = Tags.BrasaRio.FileMetaTagsId;
        internal const string FolderMetatagsOrder = Tags.BrasaRio.FolderMetatagOrderId;
    }
}

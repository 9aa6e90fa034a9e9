namespace BrasaRio.WebDavClient.Models.Options
{
    /// <summary>
    /// Members after None have no explicit values, so they count up by one: AddDocument is 1,
    /// AddFolder 2, EditFolder 3.
    /// </summary>
    [System.Flags]
    public enum UserCapabilities
    {
        None = 0,
        AddDocument,
        AddFolder,
        EditFolder,
        Download,
        CheckOut,
        CheckIn,
        CancelCheckOut,
        DeleteDocument,
        DeleteFolder,
        RenameDocument,
        RenameFolder,
        ShowVersionHistory,
        Subscribe,
        Unsubscribe,
        Permissions,
        AdvancedQuery,
        SimpleQuery,
        GroupsAndUsers,
        ShowAdminFolders,
        ChangePreferences,
        Refresh,
        RefreshAll,
        Disconnect,
        NewServer,
        RemoveServer,

        /// <summary>
        /// All takes the next number after RemoveServer, so it is 25.
        /// </summary>
        All
    }
}

namespace BrasaRio.WebDavClient.Models.Options
{
    /// <summary>
    /// Each member after None has a bit of its own, so capabilities can be combined: AddDocument
    /// is 1, AddFolder 2, EditFolder 4.
    /// </summary>
    [System.Flags]
    public enum UserCapabilities
    {
        None = 0,
        AddDocument = 1 << 0,
        AddFolder = 1 << 1,
        EditFolder = 1 << 2,
        Download = 1 << 3,
        CheckOut = 1 << 4,
        CheckIn = 1 << 5,
        CancelCheckOut = 1 << 6,
        DeleteDocument = 1 << 7,
        DeleteFolder = 1 << 8,
        RenameDocument = 1 << 9,
        RenameFolder = 1 << 10,
        ShowVersionHistory = 1 << 11,
        Subscribe = 1 << 12,
        Unsubscribe = 1 << 13,
        Permissions = 1 << 14,
        AdvancedQuery = 1 << 15,
        SimpleQuery = 1 << 16,
        GroupsAndUsers = 1 << 17,
        ShowAdminFolders = 1 << 18,
        ChangePreferences = 1 << 19,
        Refresh = 1 << 20,
        RefreshAll = 1 << 21,
        Disconnect = 1 << 22,
        NewServer = 1 << 23,
        RemoveServer = 1 << 24,

        /// <summary>
        /// All takes the next bit after RemoveServer, 1 << 25.
        /// </summary>
        All = 1 << 25
    }
}

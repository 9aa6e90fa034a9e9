/*
 * Names the application's dialogs, one member per dialog kind, with implicit values that follow
 * declaration order from Connect (0) onward. Because the values are positional, inserting a member
 * mid-list renumbers every later member, and any integer already stored for one would then name a
 * different dialog.
 */
namespace BrasaRio.Client.Core.Models
{
    public enum Dialog
    {
        Connect,
        CheckIn,
        About,
        AutoUpdate,
        DownloadUpdate,
        CreateDocumentView,
        EditFolder,
        UpdateDocumentTags,
        UpdateAllDocumentsTags,
        Subscribe,
        Preferences,
        ChangeMyPassword,
        ProgressUI,
        CheckoutOpen,
        RenameFavourites,
        RenameDocument,
        AddTags,
        VersionHistory,
        Confirmation,
        LogoConfirmation,
        LogoInformation,
        Information,
        CheckInUnchanged,
        UndoLockOfChanged,
        FolderColumns,
        SaveView,
        RenameView,
        EditShare,
        CannotRestore,
        Permissions,
        FileInUseWarning,
        RepromptPasswordViewModel,
        OverwriteFile,
        SearchFile,
        SaveAs,
        LicenceManager,
        EmailServerConfiguration,
        UsersAndGroups,
        TemplateManager,
        TagManager,
        OpenFileConfirmation,
        QuickLook,
        Report,
        ReportParameters,
        GeneralNotification,
        ErrorNotification,
        WarningNotification,
        LoadError,
        LoadResult,
        ExtensionManager,
        AddPlugin,
        /// <summary>
        /// ChooseOption is the 52nd member, value 51; adding members after it leaves existing
        /// values unchanged.
        /// </summary>
        ChooseOption
    }
}

/*
 * User preference settings held as a flat property bag: display and listing options, password
 * reprompting, file-handling and comparison choices, mail-as-attachment text, timeouts and window
 * layout. Nothing is validated or defaulted here except MainWindowBounds. Numbers start at 0,
 * enums at their zero member, and lists and strings at null until they are assigned or
 * deserialized.
 */
using System;
using System.Collections.Generic;

namespace BrasaRio.Services.Models.Preferences
{
    public class Preferences
    {
        public DateFormatType DateFormat { get; set; }

        public int MaximumLines { get; set; }

        public bool IsRepromtPassword { get; set; }

        public int RepromtPasswordAfter { get; set; }

        public LoggingType Logging { get; set; }

        public bool IsHighlightCheckout { get; set; }

        public ListingType FolderFileListingStyle { get; set; }

        public DropdownSearchType DropdownSearch { get; set; }

        public FormatTextType FormatText { get; set; }

        public int MaximumRecentDocuments { get; set; }

        public OnStartUpType OnStartUp { get; set; }

        /// <summary>
        /// Nullable, so having no connection is stored as null rather than Guid.Empty.
        /// </summary>
        public Guid? ConnectionId { get; set; }

        public OnSelectServerType OnSelectServer { get; set; }

        public bool IsDisableRememberPassword { get; set; }

        public bool IsRemoveLocalVersions { get; set; }

        public ActionOnFileDoubleClickType ActionFileDoubleClick { get; set; }

        /// <summary>
        /// Uses the same enum as ActionFileDoubleClick, so link clicks offer the same set of
        /// choices.
        /// </summary>
        public ActionOnFileDoubleClickType ActionLinkClick { get; set; }

        public AskOnFileOverwriteType AskOnFileOverwrite { get; set; }

        public bool IsRunDefaultApplicationOnFileDownload { get; set; }

        public bool IsAllowViaMenuOption { get; set; }

        public bool IsAllowViaDragAndDrop { get; set; }

        public bool IsOnInitialUpload { get; set; }

        public bool IsOnCheckIn { get; set; }

        public bool IsOnUndoLock { get; set; }

        public bool OpenSearchInNewTab { get; set; }

        public bool OpenFavouritesInNewTab { get; set; }

        public bool OpenLinkInNewTab { get; set; }

        public OptionMonitorContentsType OptionMonitorContents { get; set; }

        public FileExistsWhenAddingType FileExistsWhenAdding { get; set; }

        /// <summary>
        /// Null unless set, so a reader must handle a missing list separately from an empty one.
        /// </summary>
        public List<string> FileExtensionExcludeList { get; set; }

        public bool IsDoNotPromptForCommentsOnInitialUploadIfOtherTags { get; set; }

        public bool IsEnaibleMailAsAttachment { get; set; }

        public string From { get; set; }

        public string Text { get; set; }

        public string Subject { get; set; }

        public List<string> MailingList { get; set; }

        public VersionOfMsOfficeToUseType VersionOfMsOfficeToUse { get; set; }

        public CompareWordFilesUsingType CompareWordFilesUsing { get; set; }

        public CompareOtherFileTypesUsingType CompareOtherFileTypesUsing { get; set; }

        /// <summary>
        /// Plain strings; this class imposes no format on them.
        /// </summary>
        public string FileTypes { get; set; }

        public string DocumentTemplates { get; set; }

        public bool IsDefaultDocumentNameToMasterName { get; set; }

        /// <summary>
        /// Whole seconds; the value is 0 when nothing is assigned.
        /// </summary>
        public int TimeoutSeconds { get; set; }
        public bool IsXBrasario { get; set; }

        public bool RemoveAttachedFileMetadata { get; set; }

        public bool RemoveDownloadedFileMetadata { get; set; }

        /// <summary>
        /// Initialized inline, so a new instance, or JSON lacking this member, still yields a
        /// non-null WindowBounds.
        /// </summary>
        public WindowBounds MainWindowBounds { get; set; } = new WindowBounds();

        public List<string> ToolbarCommands { get; set; } 

        public bool HideInactiveUsers { get; set; }
    }
}

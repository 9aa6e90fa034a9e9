/*
 * Opens the tag or template manager dialog after checking out the folder's XML documents. It
 * browses a folder, keeps its XML documents and checks out those not yet checked out. It then
 * opens the requested manager dialog unless that checkout's progress was canceled. For TagManager
 * it first refuses, with a warning, if any of those files is checked out by another user. It also
 * undoes changes or unlocks a folder through the version service, then publishes messages that
 * refresh the left bar collections and the active tab's list view. LockDocumentsAndOpenManager and
 * LockDocuments share isOpenDialogCanceled, so the flag must be reset before LockDocuments runs.
 */
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Client;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Version;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BrasaRio.Client.Core.Concrete.Helpers
{
    /// <summary>
    /// Administration Helper class
    /// </summary>
    public class AdministrationHelper
    {
        private readonly IFoldersService foldersService;
        private readonly IVersionService versionService;
        private readonly IFileSystemHelper fileSystemHelper;
        /// <summary>
        /// Lazy, so the dialogs and tabs services are only created when .Value is first read inside
        /// the methods below.
        /// </summary>
        private readonly System.Lazy<IDialogsService> dialogsService;
        private readonly System.Lazy<ITabsService> tabsService;
        private readonly IMessageHub messageHub;
        private readonly ProgressHelper progressHelper;
        /// <summary>
        /// Reset before each open attempt and written in LockDocuments, so only the current
        /// checkout's cancellation blocks opening.
        /// </summary>
        private bool isOpenDialogCanceled;

        public AdministrationHelper(IFoldersService foldersService,
            IFileSystemHelper fileSystemHelper,
            System.Lazy<IDialogsService> dialogsService,
            ProgressHelper progressHelper,
            IVersionService versionService,
            IMessageHub messageHub,
            System.Lazy<ITabsService> tabsService)
        {
            this.foldersService = foldersService;
            this.fileSystemHelper = fileSystemHelper;
            this.dialogsService = dialogsService;
            this.progressHelper = progressHelper;
            this.versionService = versionService;
            this.messageHub = messageHub;
            this.tabsService = tabsService;
        }

        /// <summary>
        /// Only TemplateManager and TagManager can lead to a dialog opening; for any other Dialog
        /// value this method browses the folder and then does nothing more.
        /// </summary>
        internal async Task LockDocumentsAndOpenManager(string folderPath,
            Dialog managerDialog,
            bool askOnOverwrite)
        {
            // TemplateManager opens whatever the files' checkout state; TagManager is decided
            // below; any other dialog stays false.
            var canOpenManager = managerDialog == Dialog.TemplateManager;

            // Asks the server only for the DAV displayname column of the folder's items.
            var filesCollection = await foldersService
                    .Browse(new BrowseCriteria
                    {
                        Path = new WebDavClient.Models.DavPath(folderPath),
                        Columns = new List<Services.Abstracts.Tags.ITagDescriptor>
                        {
                            new Services.Models.Administration.Tags.TagDescriptor
                            {
                                Name = "displayname",
                                Namespace = "DAV:"
                            }
                        }
                    });
            // Keeps documents whose extension from fileSystemHelper equals ".xml": for example
            // "tags.xml" is kept, while "readme.txt" and subfolders are dropped.
            var filesToCheckout = filesCollection
                .Items
                .Where(i => i.Type == ObjectType.Document && fileSystemHelper.FileExtension(i.Name) == ".xml")
                .ToList();

            if (managerDialog == Dialog.TagManager)
            {
                // One file checked out by another user is enough to block; for example, three
                // files where one has IsCheckedOut true and CheckedOutToMe false give false. Files
                // checked out to this user do not block.
                canOpenManager = !filesToCheckout.Any(i => i.IsCheckedOut && !i.CheckedOutToMe);
                if (!canOpenManager)
                {
                    this.dialogsService.Value.Open(Dialog.LogoInformation, new InformationParameters
                    {
                        Title = Localizations.Properties.Core.CoreTerms.Common_Title_WarningNoDots,
                        Text = Localizations.Properties.Core.CoreTerms.AdministrationHelper_Text_AnotherAdmin,
                        ButtonText = Localizations.Properties.Core.CoreTerms.Common_Button_OK
                    });
                }
            }

            if (canOpenManager)
            {
                this.isOpenDialogCanceled = false;
                // Already checked-out files are skipped. For TemplateManager that includes files
                // held by other users, and the dialog still opens.
                var notCheckedOutFiles = filesToCheckout.Where(f => !f.IsCheckedOut).ToList();
                if (notCheckedOutFiles.Any())
                {
                    // The returned VersionResult is not used here; only the cancel flag written by
                    // LockDocuments decides the next step.
                    await this.LockDocuments(notCheckedOutFiles, askOnOverwrite); // checks out all tag files
                }

                // The flag stays false when nothing needed a checkout.
                if (!this.isOpenDialogCanceled) //if hasn't been canceled
                {
                    this.dialogsService.Value.Open(managerDialog);
                }
            }
        }

        private async Task<VersionResult> LockDocuments(IEnumerable<ObjectDescriptor> documents,
            bool askOnFileOverwrite)
        {
            // A fresh progress per call; its CancellationToken is read after the awaited checkout.
            var progress = progressHelper.StartProgress();
            // askOnFileOverwrite is handed to DownloadHelper, together with a FileOperationHelper
            // labelled with the localized check-out operation name.
            var checkOutResult = await this.versionService.CheckOut(documents,
                                                                    progress,
                                                                    new DownloadHelper(
                                                                        this.dialogsService.Value,
                                                                        fileSystemHelper,
                                                                        askOnFileOverwrite),
                                                                    new FileOperationHelper(
                                                                        this.dialogsService.Value,
                                                                        this.fileSystemHelper,
                                                                        ClientTerms.FileOperationHelper_CheckOutOperationName));
            // Records whether the user canceled during checkout, so the caller can skip opening
            // the dialog after the await.
            this.isOpenDialogCanceled = progress.CancellationToken.IsCancellationRequested;
            return checkOutResult;
        }

        internal async Task UndoChanges(ObjectDescriptor folder)
        {
            var progress = progressHelper.StartProgress();
            // Unlike UnlockDocuments, the refresh messages below are published even when no
            // objects changed.
            var result = await versionService.UndoChanges(folder, progress);
            // false means RecentDocuments also receives the changed items.
            RefreshFavouritesAndRecentDocuments(result, false);
            Refresh(result);
        }

        internal async Task UnlockDocuments(ObjectDescriptor folder)
        {
            var progress = progressHelper.StartProgress();
            var result = await versionService.UnlockFolder(folder, progress);

            // Refreshes only when unlocking changed at least one object.
            if (result
                .ChangedObjects
                .Any())
            {
                RefreshFavouritesAndRecentDocuments(result, false);
                Refresh(result);
            }          
        }

        private void Refresh(VersionResult result)
        {
            // Targets the active tab, or Guid.Empty when there is none, and asks for a list view
            // refresh only.
            messageHub.Publish(new RefreshRequested
            {
                TabId = tabsService.Value.ActiveTabId ?? System.Guid.Empty,
                ChangedObjects = result.ChangedObjects,
                RefreshTarget = RefreshPanels.ListView
            });
        }

        /// <summary>
        /// Maps each changed object to a ChangedItem carrying isCheckedOut. It then publishes three
        /// updates in order: RecentDocuments, CheckedOut, Favourites.
        /// </summary>
        private void RefreshFavouritesAndRecentDocuments(VersionResult changesResult, bool isCheckedOut)
        {
            var changedItems = changesResult.ChangedObjects.Select(o => new ChangedItem { Path = o.Path, IsCheckedOut = isCheckedOut }).ToList();
            // With isCheckedOut true, RecentDocuments would get null; both callers pass false, so
            // it gets the list.
            this.messageHub.Publish(new LeftBarUpdateRequest
            {
                Collection = LeftBarCollection.RecentDocuments,
                ChangedObjects = isCheckedOut ? null : changedItems
            });

            // CheckedOut and Favourites receive the same list instance.
            this.messageHub.Publish(new LeftBarUpdateRequest
            {
                Collection = LeftBarCollection.CheckedOut,
                ChangedObjects = changedItems
            });
            this.messageHub.Publish(new LeftBarUpdateRequest
            {
                Collection = LeftBarCollection.Favourites,
                ChangedObjects = changedItems
            });
        }
    }
}

/*
 * Builds the can-execute checks and actions behind the report, compare, custom-footer print,
 * e-mail unpack, duplicate and trash commands of CommandHelper. Most checks read ActiveSelection
 * together with the IsConnected and IsReadOnly flags. Actions call the version, folder, document
 * and trash services, open dialogs through dialogsService, and publish messageHub messages so
 * views, menus and tabs react. Compare works in two steps: StartNewCompare stores ComparedObject
 * and publishes a CompareTo menu item, and CompareDocuments later pairs that object with the
 * current selection. Trash checks decide between "in trash" and "outside trash" by whether the
 * active tab's root folder path starts with "/Trash/".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Core.Models.Reports;
using BrasaRio.Localizations.Properties.Client;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Localizations.Properties.Services;
using BrasaRio.Pipeline.HostViews;
using BrasaRio.Pipeline.HostViews.Extensions;
using BrasaRio.Pipeline.HostViews.Models;
using BrasaRio.Pipeline.HostViews.PluginResults;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Administration.Tags;
using BrasaRio.Services.Models.Preferences;
using BrasaRio.Services.Models.Reports;
using BrasaRio.Services.Models.Tags;
using BrasaRio.WebDavClient.Models;
using DavPath = BrasaRio.WebDavClient.Models.DavPath;

namespace BrasaRio.Client.Core.Concrete.Helpers
{
    public partial class CommandHelper
    {
        /// <summary>
        /// Wraps one report list item in a relay command. Because &amp;&amp; binds tighter than ||,
        /// the single-document selection check applies only to the "@{selecteddocument}"
        /// placeholder, while an empty parameter or "@{selectedfolder}" only needs a connected,
        /// writable session.
        /// </summary>
        internal ICommand CreateReportCommand(ReportListItem report)
        {
            return commandProvider.CreateRelayCommand(o => IsConnected && !IsReadOnly &&
                                                           (string.IsNullOrEmpty(report.DynamicParameter) ||
                                                            report.DynamicParameter == "@{selectedfolder}" ||
                                                            report.DynamicParameter == "@{selecteddocument}" &&
                                                            ActiveSelection.Count == 1 &&
                                                            ActiveSelection[0].Type == ObjectType.Document),
                (o) =>
            {
                // Only document-type reports open the report dialog; for any other type, executing
                // the command does nothing.
                if (report.Type == ObjectType.Document)
                {
                    var reportParameters = new ReportDialogParameters()
                    {
                        Report = report
                    };

                    if (!string.IsNullOrEmpty(report.DynamicParameter))
                    {
                        if (report.DynamicParameter == "@{selectedfolder}")
                        {
                            // Resolves the folder placeholder: with zero or several selected items
                            // it uses the active tab's root folder, with one selected document it
                            // uses that document's parent folder, and with one selected folder it
                            // passes the folder itself.
                            reportParameters.SelectedObject = ActiveSelection.Count != 1 ? new NamedObjectDescriptor() { Path = tabsService.Value.RootFolder.Path, Name = fileSystemHelper.FolderName(tabsService.Value.RootFolder.Path.ToString()) } :
                                ActiveSelection[0].Type == ObjectType.Document ? new NamedObjectDescriptor() { Path = ActiveSelection[0].Parent.Path, Name = fileSystemHelper.FolderName(ActiveSelection[0].Parent.Path.ToString()) } : ActiveSelection[0];
                        }

                        if (report.DynamicParameter == "@{selecteddocument}")
                        {
                            // The can-execute check requires exactly one selected document for
                            // this placeholder, so index 0 exists when the command runs after that
                            // check.
                            reportParameters.SelectedObject = ActiveSelection[0];
                        }
                    }



                    dialogsService.Value.Open(Dialog.Report, reportParameters);
                }
            });
        }


        /// <summary>
        /// Requires the compare plugin, exactly one selected item, and the plugin's approval of
        /// that item's path as the first side of a comparison.
        /// </summary>
        private bool CanStartCompare()
        {
            return ComparePlugin != null && ActiveSelection.Count == 1 &&
                   ComparePlugin.CanStartCompare(ActiveSelection[0].Path.ToString());
        }

        /// <summary>
        /// Reads ComparedObject, which StartNewCompare sets, as the first side and the current
        /// single selection as the second.
        /// </summary>
        private bool CanCompare()
        {
            return ComparePlugin != null && ActiveSelection.Count == 1 &&
                   ComparePlugin.CanCompare(ComparedObject.Path.ToString(), ActiveSelection[0].Path.ToString());
        }

        /// <summary>
        /// Stores the first side and replaces the compare menu entry with one named after the
        /// document whose Action is CompareTo, so the next compare pairs with this object.
        /// </summary>
        private void StartNewCompare(ObjectDescriptor comparedObject)
        {
            ComparedObject = comparedObject;

            var docName = fileSystemHelper.DocumentName(comparedObject.Path.ToString());

            messageHub.Publish(new CompareMenuChangeRequested()
            {
                NewMenuItem = new MenuItem()
                {
                    Name = string.Format(CoreTerms.CommandHelper_Text_ComapreTo, docName), Action = CompareTo
                }
            });
        }

        /// <summary>
        /// Downloads ComparedObject and the new document together on a worker thread. The menu is
        /// reset and the plugin started only when exactly two changed objects come back. On a null
        /// result or any other count, the "compare to" menu entry and ComparedObject stay as they
        /// were.
        /// </summary>
        private async Task CompareDocuments(ObjectDescriptor documentToCompare)
        {
            var downloadResult = await Task.Run(async () => await versionService.Download(
                new List<ObjectDescriptor> { ComparedObject, documentToCompare }, progressHelper.StartProgress(),
                new DownloadHelper(dialogsService.Value, fileSystemHelper,
                    preferences.AskOnFileOverwrite == AskOnFileOverwriteType.OnlyIfWritable),
                new FileOperationHelper(dialogsService.Value, fileSystemHelper,
                    ClientTerms.FileOperationHelper_DownloadOperationName)
                {
                    ErrorDialogTitle = ClientTerms.FileOperationHelper_Download_ErrorTitle,
                    ErrorDialogMessage = ClientTerms.FileOperationHelper_Download_ErrorMessage,
                    OperationCompletedMessage = ClientTerms.FileOperationHelper_Download_CompleteMessage
                }, false));

            if (downloadResult != null && downloadResult.ChangedObjects.Count == 2)
            {
                // Resets the menu to the "not started" entry bound to EmptyCommand, ending the
                // current compare pairing.
                messageHub.Publish(new CompareMenuChangeRequested()
                {
                    NewMenuItem = new MenuItem()
                    {
                        Name = CoreTerms.CommandHelper_Text_ComapreNotStarted, Action = EmptyCommand
                    }
                });

                // Local file names are taken in ChangedObjects order and passed to the plugin in
                // that same order.
                string localName0 = fileSystemHelper.LocalName(downloadResult.ChangedObjects[0]);
                string localName1 = fileSystemHelper.LocalName(downloadResult.ChangedObjects[1]);

                ComparePlugin.Compare(localName0, localName1);
            }
        }

        /// <summary>
        /// The ItemDescriptor flag is true for anything that is not a document, so folders and
        /// documents are described differently to the plugin.
        /// </summary>
        private bool CanPrintSpecial()
        {
            return CustomFooterPlugin != null && ActiveSelection.Count == 1 &&
                   CustomFooterPlugin.CanRun(new object[] { new ItemDescriptor(ActiveSelection[0].Path.ToString(), ActiveSelection[0].Type != ObjectType.Document) });
        }

        private async Task PrintSpecialDocument()
        {
            // Runs the plugin off the UI thread; the "as" cast turns any result that is not a
            // FilePluginResult into null, so nothing is printed in that case.
            var result = await Task.Run(() => CustomFooterPlugin.Run(new object[] { new ItemDescriptor(ActiveSelection[0].Path.ToString(), ActiveSelection[0].Type != ObjectType.Document) }) as FilePluginResult);
            if (result != null && result.Success && !string.IsNullOrEmpty(result.FilePath))
            {
                printHelper.Print(result.FilePath);
            }
        }

        private bool CanUnpackEmail()
        {
            return UnpackEmailPluginCommand != null && ActiveSelection.Count == 1 &&
                   UnpackEmailPluginCommand.CanExecutePlugin(ActiveSelection[0].Path.ToString());
        }

        /// <summary>
        /// Downloads the selected item locally and hands the file to the unpack plugin. On success
        /// with a non-empty string value, the files listed from that value are added to a new
        /// sibling folder. Any other outcome after a non-empty download path shows the "no document
        /// found" dialog; an empty download path ends silently.
        /// </summary>
        private async Task UnpackEmail()
        {
            if (UnpackEmailPluginCommand != null)
            {
                var progress = progressHelper.StartProgress();

                try
                {
                    var downloadDestination = await versionService.DownloadVersion(ActiveSelection[0], progress, false, true);

                    // Completes the download progress before the plugin runs. The finally block
                    // completes whichever progress is current: the upload progress if one was
                    // started below, otherwise this same object again.
                    progress.Complete();

                    if (!string.IsNullOrEmpty(downloadDestination))
                    {
                        var unpackEmailResult = UnpackEmailPluginCommand.ExecutePlugin(downloadDestination);
                        if (unpackEmailResult.Success)
                        {
                            if (unpackEmailResult is StringPluginResult stringResult &&
                                !string.IsNullOrEmpty(stringResult.Value))
                            {
                                // The folder is created beside the selected e-mail, under its
                                // parent path.
                                var subFolder = await CreateEmailFolder();

                                if (subFolder != null)
                                {
                                    var filesToAdd = fileSystemHelper.ListFiles(stringResult.Value);

                                    // Reassigns the progress variable so the finally block
                                    // completes the upload progress instead of the download one.
                                    progress = progressHelper.StartProgress();
                                    progress.UpdateTotal(filesToAdd.Count, ServicesTerms.Prepare_Add_Files_Progress_Message, false);

                                    // Adds the files with an empty tag list, so no tag values are
                                    // set on them here.
                                    await documentsService.AddExistingFiles(filesToAdd, subFolder, new List<TagValue>(), progress, null);

                                    // A missing active tab id is sent as Guid.Empty. The e-mail
                                    // stays selected after the list view refreshes.
                                    messageHub.Publish(new RefreshRequested()
                                    {
                                        TabId = tabsService.Value.ActiveTabId ?? Guid.Empty,
                                        SelectedItems = new List<ObjectDescriptor>() { ActiveSelection[0] },
                                        RefreshTarget = RefreshPanels.ListView
                                    });
                                }

                                // Returns whether or not a folder was created, so the "no document
                                // found" dialog is skipped once the plugin has returned a usable
                                // path.
                                return;
                            }
                        }

                        dialogsService.Value.Open(Dialog.LogoInformation, new InformationParameters()
                        {
                            ButtonText = CoreTerms.Common_Button_OK,
                            Title = CoreTerms.CommandHelper_Title_UnpackEmail,
                            Text = CoreTerms.CommandHelper_Text_NoDocumentFound
                        });
                    }
                }
                finally
                {
                    progress.Complete();
                }
            }
        }

        /// <summary>
        /// Lists the parent folder, asking only for the DAV: displayname column, and collects the
        /// names of its non-document items. It then picks the first free candidate. For example, if
        /// FolderName yields "M" and "M_" and "M_1" already exist, it tries "M_", then "M_1", and
        /// settles on "M_2".
        /// </summary>
        private async Task<ObjectDescriptor> CreateEmailFolder()
        {
            var browseResult = await foldersService.Browse(new BrowseCriteria()
            {
                Columns = new List<BrasaRio.Services.Abstracts.Tags.ITagDescriptor>()
                    {new TagDescriptor() {Name = "displayname", Namespace = "DAV:"}},
                Path = ActiveSelection[0].Parent.Path
            });

            var existing = browseResult.Items.Where(i => i.Type != ObjectType.Document).Select(i => i.Name).ToList();
            var orgFolderName = fileSystemHelper.FolderName(ActiveSelection[0].Path.ToString());

            var folderName = orgFolderName + "_";
            int cnt = 1;
            while (existing.Contains(folderName))
                folderName = $"{orgFolderName}_{cnt++}";

            // The parent path text is concatenated directly, so the new path has a separator
            // before the name only if that text ends with one. The trailing slash marks the path
            // as a folder.
            var downloadFolder = $"{ActiveSelection[0].Parent.Path}{folderName}/";

            var createdFolder = new ObjectDescriptor() { Path = new DavPath(downloadFolder) };
            await foldersService.Create(createdFolder);

            return createdFolder;
        }

        private bool CanDuplicateItems()
        {
            // Rejects an empty or null selection and any selection where one item is the parent of
            // another. For example, selecting folder A together with a document directly inside A
            // gives false.
            return IsConnected && !IsReadOnly && !IsSelectedItemReadOnly && ActiveSelection?.Any() == true && ActiveSelection.All(o => ActiveSelection.All(s => s.Path != o.Parent?.Path));
        }

        private async Task Duplicate()
        {
            // Each selected item is cast to NamedObjectDescriptor for the service. The refresh
            // message sets no TabId and reselects the original items.
            await foldersService.Duplicate(ActiveSelection.Select(s => (NamedObjectDescriptor)s).ToList());
            messageHub.Publish(new RefreshRequested()
            {
                SelectedItems = ActiveSelection.Select(s => (ObjectDescriptor)s).ToList(),
                RefreshTarget = RefreshPanels.ListView
            });
        }

        private bool CheckCheckoutToMe()
        {
            // True as soon as at least one selected item is checked out to the current user.
            return IsConnected && ActiveSelection.Count(i => i.CheckedOutToMe) > 0;
        }

        private bool CanMoveToTrash()
        {
            // Allowed only outside the trash view. Every selected item must be not checked out,
            // deletable and accepted by trashService.CanBeRemoved. An empty selection passes All,
            // so the result is then true whenever connected.
            if (IsConnected && tabsService.Value?.RootFolder?.Path != null && !tabsService.Value.RootFolder.Path.StartsWith("/Trash/"))
            {
                return ActiveSelection.All(o => !o.IsCheckedOut && o.IsDeletable && trashService.CanBeRemoved(o));
            }

            return false;
        }

        private bool CanRestoreFromTrash()
        {
            if (IsConnected && !IsReadOnly && tabsService.Value?.RootFolder?.Path != null && tabsService.Value.RootFolder.Path.StartsWith("/Trash/"))
            {
                // Inside the trash, in writable mode, and with no selected item being the parent
                // of another; each item's Parent is read directly here.
                return ActiveSelection.All(s => ActiveSelection.All(o => o.Path != s.Parent.Path));
            }
            return false;
        }

        private bool CanDeleteFromTrash()
        {
            if (IsConnected && tabsService.Value?.RootFolder?.Path != null && tabsService.Value.RootFolder.Path.StartsWith("/Trash/"))
            {
                // Uses the same nesting rule as restore but does not require writable mode. It
                // also requires that no selected item is checked out.
                if (ActiveSelection.All(s => ActiveSelection.All(o => o.Path != s.Parent.Path)))
                {
                    return ActiveSelection.All(s => !s.IsCheckedOut);
                }
            }
            return false;
        }

        private async Task DeleteFromTrash()
        {
            var progress = progressHelper.StartProgress();
            try
            {
                var results = await trashService.Delete(ActiveSelection, progress);

                // Refreshes the active tab's list and closes tabs rooted in deleted folders only
                // when something was actually deleted.
                if (results.DeletedObjects.Any())
                {
                    messageHub.Publish(new RefreshRequested()
                    {
                        TabId = tabsService.Value.ActiveTabId ?? Guid.Empty,
                        RefreshTarget = RefreshPanels.ListView
                    });
                    CloseRemovedFoldersTabs(results.DeletedObjects);
                }

                if (results.NotDeletedObjects.Any())
                {
                    foreach (var result in results.NotDeletedObjects)
                    {
                        // Only failures whose reason contains the localized checked-out text
                        // produce a dialog, one per failed object. All other failures are not
                        // reported here.
                        if (result.Reason.Contains(CoreTerms.CommandHelper_Text_IsChekedOut))
                        {
                            string informationTitle;
                            string informationText;
                            if (result.Object.Type == ObjectType.Document)
                            {
                                informationTitle = string.Format(CoreTerms.CommandHelper_Text_CannotDeleteFile,
                                    fileSystemHelper.DocumentName(result.Object.Path.ToString()));
                                informationText = CoreTerms.CommandHelper_Text_EitherCheckFileBack;
                            }
                            else
                            {
                                informationTitle = string.Format(CoreTerms.CommandHelper_Text_CannotDeleteFolder,
                                    fileSystemHelper.FolderName(result.Object.Path.ToString()));
                                // Takes the text between the first and last single quote of the
                                // reason. For example, a reason containing 'Docs/a.txt' yields
                                // Docs/a.txt, which names the checked-out item inside the folder.
                                var checkedOutItem = result.Reason.Substring(result.Reason.IndexOf('\'') + 1,
                                    result.Reason.LastIndexOf('\'') - result.Reason.IndexOf('\'') - 1);
                                informationText =
                                    string.Format(CoreTerms.CommandHelper_Text_EitherCheckFileConcrece,
                                        checkedOutItem);
                            }

                            var parameters = new InformationParameters()
                            {
                                Title = informationTitle,
                                ButtonText = CoreTerms.Common_Button_OK,
                                Text = informationText
                            };
                            dialogsService.Value.Open(Dialog.LogoInformation, parameters);
                        }
                    }
                }
            }
            finally
            {
                progress.Complete();
            }
        }

        /// <summary>
        /// Shows a confirmation listing the names from GetMoveToTrashNames. The move runs only in
        /// the confirm callback, which reads ActiveSelection at the moment the user confirms.
        /// </summary>
        private void MoveToTrashAfterConfirm()
        {
            dialogsService.Value.Confirmation(new ConfirmationParameters()
            {
                Title = CoreTerms.CommandHelper_Title_MoveToTrash,
                Text = string.Format(CoreTerms.CommandHelper_Text_MoveToTrash, GetMoveToTrashNames()),
                ConfirmCallback = async () =>
                {
                    var fileOperationCallback = new FileOperationHelper(dialogsService.Value, fileSystemHelper,
                        ClientTerms.FileOperationHelper_MoveToTrashOperationName)
                    {
                        ErrorDialogTitle = ClientTerms.FileOperationHelper_MoveToTrash_ErrorTitle,
                        ErrorDialogMessage = ClientTerms.FileOperationHelper_MoveToTrash_ErrorMessage,
                        OperationCompletedMessage = ClientTerms.FileOperationHelper_MoveToTrash_CompleteMessage
                    };

                    var progress = progressHelper.StartProgress();

                    try
                    {
                        var result =
                            await trashService.MoveTo(ActiveSelection.Select(s => (ObjectDescriptor)s).ToList(), progress,
                                fileOperationCallback);

                        messageHub.Publish(new RefreshRequested()
                        {
                            TabId = tabsService.Value.ActiveTabId ?? Guid.Empty,
                            RefreshTarget = RefreshPanels.ListView
                        });

                        // Passes the moved objects on so tabs whose root folder was moved can be
                        // re-rooted.
                        ChangeOpenedTabFolders(result);
                    }
                    finally
                    {
                        progress.Complete();
                    }
                }
            });
        }

        /// <summary>
        /// First asks trashService which selected items can be restored and which documents already
        /// exist at their destination. It shows a CannotRestore dialog per existing document, then
        /// restores only the restorable objects. The list view and moved tab folders are updated
        /// afterwards.
        /// </summary>
        private async Task RestoreFromTrash()
        {
            var progress = progressHelper.StartProgress();

            try
            {
                var checkResult = await trashService.CheckRestoringDocuments(ActiveSelection, progress);
                bool applyForAll = false;
                bool canceled = false;
                if (checkResult.ExistingDocuments.Any())
                {
                    foreach (var document in checkResult.ExistingDocuments)
                    {
                        // The flags are set by the dialog callbacks and checked before each
                        // further dialog, so a cancel or a skip-to-all stops further prompts once
                        // that callback has run.
                        if (applyForAll || canceled)
                        {
                            break;
                        }
                        dialogsService.Value.Open(Dialog.CannotRestore, new CannotRestoreParameters()
                        {
                            Name = document.Name,
                            OnCancel = () =>
                            {
                                canceled = true;
                            },
                            OnSkip = (toAll) =>
                            {
                                applyForAll = toAll;
                            }
                        });
                    }
                }

                // A cancel stops the whole restore. Skipping, even for all, still restores every
                // object the check marked as restorable.
                if (!canceled && checkResult.RestorableObjects.Any())
                {
                    var fileOperationCallback = new FileOperationHelper(dialogsService.Value, fileSystemHelper,
                    ClientTerms.FileOperationHelper_RestoreOperationName)
                    {
                        ErrorDialogTitle = ClientTerms.FileOperationHelper_MoveToTrash_ErrorTitle,
                        ErrorDialogMessage = ClientTerms.FileOperationHelper_Restore_ErrorMessage,
                        OperationCompletedMessage = ClientTerms.FileOperationHelper_Restore_CompleteMessage
                    };

                    var result = await trashService.RestoreFrom(checkResult.RestorableObjects, progress,
                        fileOperationCallback);

                    messageHub.Publish(new RefreshRequested()
                    {
                        TabId = tabsService.Value.ActiveTabId ?? Guid.Empty,
                        RefreshTarget = RefreshPanels.ListView
                    });

                    ChangeOpenedTabFolders(result);
                }
            }
            finally
            {
                progress.Complete();
            }
        }

        /// <summary>
        /// Keeps only moved folders and publishes a tab root change only if at least one exists;
        /// moved documents never affect open tabs.
        /// </summary>
        internal void ChangeOpenedTabFolders(List<MovedObjectDescriptor> movedObjects)
        {
            var movedFolders = movedObjects.Where(o => o.Type != ObjectType.Document).ToList();
            if (movedFolders.Any())
            {
                messageHub.Publish(new TabRootFolderChangeRequested()
                {
                    Folders = movedFolders
                });
            }
        }
    }
}

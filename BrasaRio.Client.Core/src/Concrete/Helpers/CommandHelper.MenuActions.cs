/*
 * Command handlers for a partial class: the Can* checks read ActiveSelection together with
 * connection, read-only and privilege state, and the actions call services and then publish
 * messages on messageHub so that tabs and the left bar refresh. Longer operations get a progress
 * object from progressHelper and complete it in a finally block. The manager dialogs run between a
 * lock step and an unlock or undo step. Adding files maps local paths to destination DavPaths,
 * keyed by the local path, and hands them to AddExistingObjectsWithTagValues.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Abstracts;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Preferences;
using BrasaRio.Services.Models.Tags;
using BrasaRio.WebDavClient.Models;
using Serilog;
using BrasaRio.Localizations.Properties.Core;

namespace BrasaRio.Client.Core.Concrete.Helpers
{
    public partial class CommandHelper
    {
        internal void CloseRemovedFoldersTabs(List<ObjectDescriptor> removedObjects)
        {
            // Entries of type Document are dropped, and each remaining path is wrapped in a
            // MovedObjectDescriptor. When nothing remains, no message is published.
            var paths = removedObjects
                .Where(o => o.Type != ObjectType.Document)
                .Select(o => new MovedObjectDescriptor { Path = o.Path })
                .ToList();

            if (paths.Any())
            {
                messageHub.Publish(new TabRootFolderChangeRequested { AreRemoved = true, Folders = paths });
            }
        }

        private string GetMoveToTrashNames()
        {
            // Any count other than one, zero included, produces the count followed by a localized
            // term. For example, 3 becomes "3" plus that term. A single item produces its name in
            // single quotes.
            var selectionCount = ActiveSelection.Count;

            if (selectionCount != 1)
            {
                return selectionCount + CoreTerms.CommandHelper_Text_FilesFolders;
            }

            return "'" + ActiveSelection[0].Name + "'";
        }

        private bool CanPrint()
        {
            return IsConnected && ActiveSelection.Any(
                o => o.Type == ObjectType.Document);
        }

        private async Task Print()
        {
            // The progress is completed in finally, so it also ends when printing throws.
            var progress = progressHelper.StartProgress();
            try
            {
                // Only Document entries are passed to printService. Folders in the selection are
                // ignored.
                var activeDocuments = ActiveSelection.Where(o => o.Type == ObjectType.Document).Select(d => (ObjectDescriptor)d).ToList();

                await printService.Print(activeDocuments, progress);
            }
            finally
            {
                progress.Complete();
            }
        }

        private async Task OpenTemplateManager(string folderPath, Dialog managerDialog)
        {
            var folder = new ObjectDescriptor { Path = new DavPath(folderPath) };
            try
            {
                // The flag is reset before the dialog opens, so a value left from an earlier
                // session cannot trigger an undo.
                TemplateChangesCanceled = false;
                // The last argument is true only when the AskOnFileOverwrite preference is
                // OnlyIfWritable.
                await administrationHelper.LockDocumentsAndOpenManager(folderPath, managerDialog, preferences.AskOnFileOverwrite == AskOnFileOverwriteType.OnlyIfWritable);
            }
            finally
            {
                // This step runs whether the manager returns or throws. If the flag is true at
                // that point, the folder's changes are undone; otherwise its documents are
                // unlocked.
                if (TemplateChangesCanceled)
                {
                    await administrationHelper.UndoChanges(folder);
                }
                else
                {
                    await administrationHelper.UnlockDocuments(folder);
                }
            }
        }

        private async Task OpenManager(string folderPath, Dialog managerDialog)
        {
            var folder = new ObjectDescriptor { Path = new DavPath(folderPath) };
            try
            {
                await administrationHelper.LockDocumentsAndOpenManager(folderPath, managerDialog, preferences.AskOnFileOverwrite == AskOnFileOverwriteType.OnlyIfWritable);
            }
            finally
            {
                // Unlike OpenTemplateManager, this path has no undo branch and always unlocks.
                await administrationHelper.UnlockDocuments(folder);
            }
        }

        private void EmptyTrashcan()
        {
            var parameters = new ConfirmationParameters
            {
                Text = CoreTerms.CommandHelper_Text_AreYouSureWantEmptyTrash,
                ConfirmCallback = async () =>
            {
                var progress = progressHelper.StartProgress();
                try
                {
                   await trashService.EmptyTrashcan(progress);

                    // A null root folder makes the check false. Only a tab rooted under "/Trash/"
                    // gets a list-view refresh, and the TabId falls back to Guid.Empty when there
                    // is no active tab.
                    if (tabsService.Value.RootFolder?.Path.StartsWith("/Trash/") ?? false)
                    {
                        messageHub.Publish(new RefreshRequested
                        {
                            TabId = tabsService.Value.ActiveTabId ?? Guid.Empty,
                            RefreshTarget = RefreshPanels.ListView
                        });
                    }

                    // The checked-out collection is refreshed after every successful empty,
                    // whatever tab is open.
                    messageHub.Publish(new LeftBarUpdateRequest(LeftBarCollection.CheckedOut));
                }
                finally
                {
                    progress.Complete();
                }
            } 
        };

            dialogsService.Value.Confirmation(parameters);
        }

        private async Task AddToFavourites(List<ObjectDescriptor> items)
        {
            // A null items argument falls back to the active selection.
            var favourites = items
                             ?? ActiveSelection.Select(i => i as ObjectDescriptor).ToList();

            await favoritesService.AddItems(favourites);
            messageHub.Publish(new LeftBarUpdateRequest
                               {
                                   Collection = LeftBarCollection.Favourites,
                                   ChangedObjects = ActiveSelection.Select(o => new ChangedItem
                                   {
                                       IsAdded = true,
                                       IsCheckedOut = o.IsCheckedOut,
                                       Path = o.Path,
                                       NewName = o.Name
                                   }).ToList()
                               });
        }

        private bool CanUpdateDocumentsTags()
        {
            // True when at least one selected document is not checked out. A null selection gives
            // false.
            return ActiveSelection != null
                   && ActiveSelection.Any(a => !a.IsCheckedOut && a.Type == ObjectType.Document);
        }

        private bool CanEditFolder()
        {
            // At least one non-document must be selected. Without IsAdmin, every selected item,
            // documents included, needs HasAdminPrivilege.
            return IsConnected
                   && ActiveSelection.Any(o => o.Type != ObjectType.Document)
                   && (context.IsAdmin || ActiveSelection.All(f => f.HasAdminPrivilege));
        }

        private bool CanEditPermissions()
        {
            // Exactly one item must be selected, so multi-selection disables this.
            return IsConnected
                   && !IsReadOnly
                   && ActiveSelection.Count == 1
                   && (context.IsAdmin || ActiveSelection[0].HasAdminPrivilege);
        }

        internal async Task Unsubscribe(List<Subscription> subscriptionsToSave)
        {
            await subscriptionsService.Save(subscriptionsToSave);

            // Every subscription passed in is reported to the left bar as removed by path, right
            // after the save.
            messageHub.Publish(new LeftBarUpdateRequest
            {
                Collection = LeftBarCollection.Subscriptions,
                ChangedObjects = subscriptionsToSave.Select(s => new ChangedItem
                {
                    Path = s.ObjectDescriptor.Path,
                    IsRemoved = true
                }).ToList()
            });
        }

        public async Task<Dictionary<string, TagValue>> AddFiles(
            List<string> filesToAdd,
            ObjectDescriptor destination,
            Dictionary<string, TagValue> tagValues,
            List<MemoryStream> fileContents = null)
        {
            // With an empty filesToAdd the method returns this empty dictionary without calling
            // any service.
            var existingDocumentsTags = new Dictionary<string, TagValue>();
            if (filesToAdd.Any())
              {
                var objectsToAdd = new Dictionary<string, ObjectDescriptor>();
                // The stream dictionary exists only when contents were supplied, and otherwise
                // null is passed on.
                var fileStreamsToAdd = fileContents != null ? new Dictionary<string, MemoryStream>() : null;

                for (var i=0; i<filesToAdd.Count;i++)
                {
                    // Keys are the local file names, and Dictionary.Add throws on a duplicate
                    // name. The name is appended directly to destination.Path, so the separator
                    // has to come from the destination path.
                    var fileName = filesToAdd[i];
                    objectsToAdd.Add(
                        fileName,
                        new ObjectDescriptor
                            {
                                Path = new DavPath(destination.Path + GetObjectName(fileName))
                            });

                    if (fileContents != null)
                    {
                        // fileContents is paired with filesToAdd by index, so it needs at least as
                        // many entries as filesToAdd.
                        fileStreamsToAdd.Add(fileName, fileContents[i]);
                    }
                }

                if (objectsToAdd.Count > 0)
                {
                    existingDocumentsTags = await AddExistingObjectsWithTagValues(
                        objectsToAdd,
                        destination,
                        tagValues,
                        fileStreamsToAdd);
                }
            }

            return existingDocumentsTags;
        }

        private void GetAllObjects(
            KeyValuePair<string, ObjectDescriptor> folder,
            Dictionary<string, ObjectDescriptor> dictionary)
        {
            // Files are stored with the indexer, so a repeated key overwrites the earlier entry.
            var files = fileSystemHelper.ListFolderFiles(folder.Key);
            foreach (var file in files)
            {
                dictionary[file] =
                    new ObjectDescriptor
                        {
                            Path = new DavPath(
                                folder.Value.Path + GetObjectName(file))
                        };
            }

            // Each child folder is derived from its parent's DavPath. For example, a parent
            // "/Docs/" with a subfolder "X" gives "/Docs/X/", and files inside it get "/Docs/X/"
            // plus their document name.
            var folders = fileSystemHelper.ListOnlyChildFolders(folder.Key);
            foreach (var fld in folders)
            {
                var newFolder =
                    new KeyValuePair<string, ObjectDescriptor>(
                        fld,
                        new ObjectDescriptor
                            {
                                Path = new DavPath(
                                    folder.Value.Path + GetObjectName(fld))
                            });
                // Folders use Add, so a key already present throws. The folder entry is stored
                // before its own contents are collected.
                dictionary.Add(newFolder.Key, newFolder.Value);
                GetAllObjects(newFolder, dictionary);
            }
        }

        private string GetObjectName(string fileName)
        {
            // Folder names get a trailing "/" so that later concatenations produce child paths
            // beneath them.
            if (fileSystemHelper.CheckFolder(fileName))
            {
                return fileSystemHelper.FolderName(fileName) + "/";
            }

            return fileSystemHelper.DocumentName(fileName);
        }

        public async Task<List<CheckoutableObject>> PrepareDocumentsForMoveOrCopy(
            TreeDragDropMoveData moveDestination,
            CopyAction action,
            IProgress progress)
        {
            // Top-level documents are rebased onto the destination path with their Name.
            var filesToAdd = moveDestination.Items.Where(f => f.Type == ObjectType.Document)
                                            .Select(
                                                file => new ObjectDescriptor
                                                        {
                                                            Path = new DavPath(moveDestination.Destination.Path + file.Name)
                                                        })
                                            .ToList();

            // Only Document and Folder types are handled. Items of any other type are skipped.
            var foldersToPrepare = moveDestination.Items
                                                    .Where(
                                                        f => f.Type == ObjectType.Folder).ToList();

            // The total is the folder count, and each folder below advances it by one step.
            progress.UpdateTotal(foldersToPrepare.Count, CoreTerms.CommandHelper_Text_Preparing, false);
            foreach (var folder in foldersToPrepare)
            {
                progress.Step(string.Format(CoreTerms.CommandHelper_Text_PreparingParam, folder.Path));
                // The descriptors returned for a folder's contents are appended exactly as the
                // service returns them.
                var subItems = await foldersService.ListAllFolderFiles(folder);
                filesToAdd.AddRange(subItems);
            }

            // The result is whatever documentsService reports as already present among the
            // collected descriptors.
            var result = await documentsService.ExistingDocuments(filesToAdd);

            return result;
        }
        public async Task<bool> CheckExistingObjectsForMerge(
            Dictionary<string, ObjectDescriptor> objectsToAdd,
            ObjectDescriptor destination,
            Dictionary<string, MemoryStream> filesStreamsToAdd,
            IProgress progress)
        {
            // The same progress object is used for this check and is captured for the later merge.
            var anyDocumentExists = await documentsService.AnyExistingDocuments(objectsToAdd.Values.ToList(), progress);
            if (anyDocumentExists)
            {
                // The merge runs only from the dialog's confirm callback. Closing the dialog
                // abandons the add.
                dialogsService.Value.Open(
                    Dialog.Confirmation,
                    new ConfirmationParameters
                    {
                        Title = CoreTerms.CommandHelper_Text_FilesFoldersAlreadyExistDestination,
                        Text = CoreTerms.CommandHelper_Text_SomeFilesOrFoldersAlreadyExist,
                        ButtonText = CoreTerms.CommandHelper_Button_MergeVersion,
                        ButtonCloseText = CoreTerms.CommandHelper_Button_AbadonAdd,
                        ConfirmCallback = async () =>
                        {
                            await MergeFolders(
                                objectsToAdd,
                                destination,
                                filesStreamsToAdd,
                                progress);
                        }
                    });
            }

            // The return value tells whether collisions were found, not whether the user chose to
            // merge.
            return anyDocumentExists;
        }
    }
}

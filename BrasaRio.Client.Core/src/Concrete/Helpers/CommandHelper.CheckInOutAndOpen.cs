/*
 * Adds local files and folders to the server, collects tag values through dialogs, checks
 * documents in, undoes check-outs and opens documents or folders locally. Results go out as
 * messages on messageHub: list refreshes, monitoring checks, left-bar updates and recent-document
 * updates. AddObjects walks the folders to add recursively and uploads each folder's documents one
 * tag group at a time before it creates that folder's subfolders. The tag dialog helpers report a
 * cancelled dialog by throwing TaskCanceledException. CheckIn and UndoCheckOut wrap the version
 * service call in a progress that is completed in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Core.Models.Tags;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models;
using BrasaRio.WebDavClient.Models;
using BrasaRio.Services.Models.Tags;
using BrasaRio.Services.Models.Version;

namespace BrasaRio.Client.Core.Concrete.Helpers
{
    public partial class CommandHelper
    {
        /// <summary>
        /// Refreshes the active tab's list view with the added objects selected, then asks for a
        /// monitoring check of only the documents among them; an empty list publishes nothing, and
        /// a null active tab id is sent as Guid.Empty.
        /// </summary>
        public void RequestRefreshForAddedObjects(List<ObjectDescriptor> addedObjects)
        {
            if (!addedObjects.Any())
            {
                return;
            }

            messageHub.Publish(new RefreshRequested
            {
                TabId = tabsService.Value.ActiveTabId ?? Guid.Empty,
                SelectedItems = addedObjects,
                RefreshTarget = RefreshPanels.ListView
            });
            messageHub.Publish(new MonitoringCheckRequested
            {
                ChangedObjects = addedObjects
                    .Where(o => o.Type == ObjectType.Document)
                    .ToList()
            });
        }

        /// <summary>
        /// Recurses from currentFolder, using objectsToAdd (keyed by local path) as the full set
        /// and taking at each level only the entries whose parent is currentFolder; every created
        /// or uploaded object is appended to addedObjects, so a folder always precedes its own
        /// contents there. Example: folder A holds a1 (tag group X), a2 (group Y) and subfolder B;
        /// AddExistingFiles runs once with [a1] and X's tags and once with [a2] and Y's, then B is
        /// created, added and recursed into.
        /// </summary>
        private async Task AddObjects(ObjectDescriptor currentFolder, Dictionary<string, ObjectDescriptor> objectsToAdd, List<ObjectsTags> documentTags, Dictionary<string, MemoryStream> fileContents, IProgress progress, List<ObjectDescriptor> addedObjects, FileOperationHelper fileOperationHelper)
        {
            var folderContent = objectsToAdd.Where(f => f.Value.Parent.IsEqualsTo(currentFolder.Path)).ToList();

            // Cancellation is checked once before the documents are uploaded and again before each
            // subfolder, so an upload already running is not interrupted here.
            if (progress.CancellationToken.IsCancellationRequested)
            {
                return;
            }

            foreach (var documentTag in documentTags)
            {
                // A tag group whose documents lie in other folders yields an empty list here, and
                // AddExistingFiles is still called with it.
                var latestFilesToAdd = folderContent
                    .Where(x => documentTag.Objects.Contains(x.Value) && x.Value.Type == ObjectType.Document).Select(x => x.Key).ToList();
                var newlyAddedDocuments = await documentsService.AddExistingFiles(latestFilesToAdd,
                    currentFolder, documentTag.TagValues, progress, fileOperationHelper, fileContents);
                if (newlyAddedDocuments != null && newlyAddedDocuments.Any())
                {
                    addedObjects.AddRange(newlyAddedDocuments);
                }
            }

            // Non-document entries are treated as folders to create; their own contents are
            // handled by the recursive call, not by this loop.
            foreach (var objectPair in folderContent.Where(x => x.Value.Type != ObjectType.Document))
            {
                if (progress.CancellationToken.IsCancellationRequested)
                {
                    break;
                }

                try
                {
                    progress.UpdateMessage(string.Format(CoreTerms.CommandHelper_CreateFolder, fileSystemHelper.FolderName(objectPair.Key)));
                    await foldersService.Create(objectPair.Value);

                    addedObjects.Add(objectPair.Value);
                    await AddObjects(objectPair.Value, objectsToAdd, documentTags, fileContents, progress, addedObjects, fileOperationHelper);
                }
                catch (Exception ex)
                {
                    // HandleException decides whether to continue; a false result ends only this
                    // level of recursion, and the caller's loop then moves on to its next folder.
                    var proceed = fileOperationHelper.HandleException(ex, objectPair.Value);
                    if (!proceed)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the cached data the tag dialog needs when it is shown for many objects: tag
        /// values of the selected documents, tag values of every ancestor folder, and the document
        /// tags defined on each distinct parent folder.
        /// </summary>
        private async Task<UpdateTagsParameters> PrepareParametersForMultipleOperationsAsync(List<ObjectDescriptor> objects, List<global::BrasaRio.Services.Models.Tags.TagValue> tagValues)
        {
            var updateTagsParams = new UpdateTagsParameters
            {
                FoldersTagsValues = new Dictionary<ObjectDescriptor, List<global::BrasaRio.Services.Models.Tags.TagValue>>(),
                FolderDocumentTags = new List<ObjectTag>(),
                DocumentsTagValues = new Dictionary<ObjectDescriptor, List<global::BrasaRio.Services.Models.Tags.TagValue>>()
            };

            // Only objects that are non-null documents are passed, and the resulting dictionary
            // replaces the empty one created above.
            Task.Run(async () => { updateTagsParams.DocumentsTagValues = await documentsService.DocumentsTagValues(objects.Where(ob => ob is { Type: ObjectType.Document })); }).GetAwaiter().GetResult();

            foreach (var document in objects)
            {
                var parentFolder = document.Parent;
                // Walks each object's ancestor chain up to the root, fetching a folder's tag
                // values only the first time it is met; the ContainsKey check also keeps
                // Dictionary.Add from throwing on a repeated key. Example: for /a/b/x and /a/c/y,
                // folders b and a are fetched for the first object, then c for the second, and a
                // is skipped.
                while (parentFolder != null)
                {
                    if (updateTagsParams.FoldersTagsValues.ContainsKey(parentFolder))
                    {
                        parentFolder = parentFolder.Parent;
                        continue;
                    }

                    var folderValues = await foldersService.FolderTagValues(parentFolder);
                    updateTagsParams.FoldersTagsValues.Add(parentFolder, folderValues);
                    parentFolder = parentFolder.Parent;
                }
            }

            // Distinct keeps a shared parent from being queried twice, which would also duplicate
            // its tags in FolderDocumentTags.
            var destinationParents = objects.Select(o => o.Parent).Distinct().ToList();
            foreach (var docSource in destinationParents)
            {
                try
                {
                    var documentTags = await foldersService.DocumentTags(docSource);
                    updateTagsParams.FolderDocumentTags.AddRange(documentTags);
                }
                catch (ServiceException ex)
                {
                    // A GeneralWebDavError means that parent contributes no document tags; every
                    // other service error kind is rethrown to the caller.
                    if (ex.Kind != ServiceExceptionKind.GeneralWebDavError)
                    {
                        throw;
                    }
                }
            }

            return updateTagsParams;
        }

        /// <summary>
        /// Shows one tag dialog for all objects and returns the tag updates it produced. canceled
        /// starts true and only OnUpdate clears it, so a dialog closed without an update ends in
        /// TaskCanceledException.
        /// </summary>
        private List<UpdateObjectTags> GetObjectTags(List<ObjectDescriptor> objects, List<global::BrasaRio.Services.Models.Tags.TagValue> tagValues)
        {
            var updateObjectTags = new List<UpdateObjectTags>();
            bool canceled = true;

            dialogsService.Value.Open(Dialog.UpdateDocumentTags, new UpdateTagsParameters
            {
                Documents = objects,
                UpdateTagsAction = UpdateTagsActionType.CheckingIn,
                IsNewAdd = true,
                TagValues = tagValues,
                DisplayApplyToAll = false,
                OnUpdate = (actionUpdateTags, _) =>
                {
                    updateObjectTags.AddRange(actionUpdateTags.UpdateObjectTags);
                    // A new name on the first update renames the first object by concatenating its
                    // parent path with the new name; this indexing requires OnUpdate to deliver at
                    // least one entry.
                    if (updateObjectTags[0].NewName != null)
                    {
                        objects[0].Path = new DavPath(objects[0].Parent.Path + updateObjectTags[0].NewName);
                    }

                    canceled = false;
                }
            });

            if (canceled)
            {
                throw new TaskCanceledException();
            }

            return updateObjectTags;
        }

        /// <summary>
        /// Collects tag choices either per object (diplayApplyToAll) or once for all objects,
        /// returning tag groups, renames and, if chosen, the apply-to-all values. In both modes a
        /// cancel throws TaskCanceledException and discards any choices already made.
        /// </summary>
        private UpdateTagsResult GetObjectTags(List<ObjectDescriptor> objects, List<global::BrasaRio.Services.Models.Tags.TagValue> tagValues, UpdateTagsParameters cachedParameters, bool diplayApplyToAll)
        {
            var updateTagsResult = new UpdateTagsResult
            {
                ObjectsTags = new List<ObjectsTags>()
            };
            bool canceled = true;

            if (diplayApplyToAll)
            {
                ObjectsTags currentObjectsTags = null;

                // One dialog per object until the user ticks apply-to-all; the objects after that
                // are appended to the last group without a dialog. Example: for x, y and z, if x
                // is confirmed normally and y with apply-to-all, the result is groups {x} and {y,
                // z}.
                foreach (var objectDescriptor in objects)
                {
                    if (updateTagsResult.ApplyToAll && currentObjectsTags != null)
                    {
                        currentObjectsTags.Objects.Add(objectDescriptor);
                        continue;
                    }

                    // The cached folder and document tag data is passed through as-is; a null
                    // cachedParameters leaves those fields null.
                    dialogsService.Value.Open(Dialog.UpdateDocumentTags, new UpdateTagsParameters
                    {
                        Documents = new List<ObjectDescriptor> {objectDescriptor},
                        AllDocuments = new List<ObjectDescriptor>(objects),
                        UpdateTagsAction = UpdateTagsActionType.CheckingIn,
                        IsNewAdd = true,
                        TagValues = tagValues,
                        DisplayApplyToAll = true,
                        ApplyToFilesNumber = objects.Count,
                        FoldersTagsValues = cachedParameters?.FoldersTagsValues,
                        FolderDocumentTags = cachedParameters?.FolderDocumentTags,
                        DocumentsTagValues = cachedParameters?.DocumentsTagValues,
                        OnUpdate = (actionUpdateTags, applyToAll) =>
                        {
                            updateTagsResult.ApplyToAll = applyToAll;

                            var updatedTags = actionUpdateTags.UpdateObjectTags[0];

                            // A rename is recorded only when the dialog returns a non-null name
                            // that differs from the old one.
                            if (updatedTags.NewName != null && !updatedTags.NewName.Equals(updatedTags.OldName))
                            {
                                var objectToRename = new ObjectToRename
                                {
                                    Descriptor = objectDescriptor,
                                    NewName = updatedTags.NewName,
                                    OldName = updatedTags.OldName
                                };
                                updateTagsResult.RenameObjects.Add(objectToRename);
                            }

                            currentObjectsTags = new ObjectsTags
                            {
                                TagValues = updatedTags.SetTags,
                                Objects = new List<ObjectDescriptor> {objectDescriptor}
                            };
                            updateTagsResult.ObjectsTags.Add(currentObjectsTags);

                            if (updateTagsResult.ApplyToAll)
                            {
                                // The applied values are keyed by tag Id and copied into new
                                // TagValue objects carrying only Id and Value; duplicate Ids in
                                // SetTags would make ToDictionary throw.
                                updateTagsResult.ApplyToAllTagValues = updatedTags.SetTags.ToDictionary(x => x.Id, t => new global::BrasaRio.Services.Models.Tags.TagValue { Id = t.Id, Value = t.Value });
                            }

                            canceled = false;
                        },
                        OnCancel = () => canceled = true
                    });

                    // Cancelling any dialog stops the loop, and the check after the branches then
                    // throws.
                    if (canceled)
                    {
                        break;
                    }
                }
            }
            else
            {
                // A single dialog covers every object, only the first returned update is read, and
                // all objects share that one tag group; the rename here uses the update's
                // ObjectToUpdate instead of a loop variable.
                dialogsService.Value.Open(Dialog.UpdateDocumentTags, new UpdateTagsParameters
                {
                    Documents = objects,
                    UpdateTagsAction = UpdateTagsActionType.CheckingIn,
                    IsNewAdd = true,
                    TagValues = tagValues,
                    DisplayApplyToAll = false,
                    OnUpdate = (actionUpdateTags, applyToAll) =>
                    {
                        updateTagsResult.ApplyToAll = applyToAll;

                        var updatedTags = actionUpdateTags.UpdateObjectTags[0];
                        if (updatedTags.NewName != null && !updatedTags.NewName.Equals(updatedTags.OldName))
                        {
                            var objectToRename = new ObjectToRename
                            {
                                Descriptor = updatedTags.ObjectToUpdate,
                                NewName = updatedTags.NewName,
                                OldName = updatedTags.OldName
                            };
                            updateTagsResult.RenameObjects.Add(objectToRename);
                        }

                        updateTagsResult.ObjectsTags.Add(new ObjectsTags
                        {
                            TagValues = updatedTags.SetTags,
                            Objects = objects
                        });

                        if (updateTagsResult.ApplyToAll)
                        {
                            updateTagsResult.ApplyToAllTagValues = updatedTags.SetTags.ToDictionary(x => x.Id, t => new global::BrasaRio.Services.Models.Tags.TagValue { Id = t.Id, Value = t.Value });
                        }

                        canceled = false;
                    },
                    OnCancel = () => canceled = true
                });
            }

            if (canceled)
            {
                throw new TaskCanceledException();
            }

            return updateTagsResult;
        }

        /// <summary>
        /// Checks the objects in under a progress that is always completed. When anything changed,
        /// it refreshes the active tab's details, the left bar, the recent documents and the list
        /// view. It returns the result's TagValues even when nothing changed.
        /// </summary>
        internal async Task<Dictionary<string, global::BrasaRio.Services.Models.Tags.TagValue>> CheckIn(IEnumerable<ObjectDescriptor> objectsToCheckIn)
        {
            var progress = progressHelper.StartProgress();
            try
            {
                // The UploadHelper is built from the dialog and file system helpers so the version
                // service can ask the user questions during the upload.
                var changesResult = await versionService.CheckIn(objectsToCheckIn, false, progress, new UploadHelper(dialogsService.Value, fileSystemHelper), null);

                if (changesResult.ChangedObjects.Any())
                {
                    messageHub.Publish(new TabChangeRequest
                    { 
                        TabId = tabsService.Value?.ActiveTabId ?? Guid.Empty, 
                        Action = TabAction.RefreshDetailsRequested 
                    });
                    RefreshCheckedOutObjects(changesResult, false);
                    Refresh(changesResult);
                }

                return changesResult.TagValues;
            }
            finally
            {
                progress.Complete();
            }
        }

        /// <summary>
        /// Checks out the active selection, then reloads the left bar's checked-out collection once
        /// CheckOutAsync has finished.
        /// </summary>
        private async Task CheckOut()
        {
            await CheckOutAsync(ActiveSelection);
            messageHub.Publish(new LeftBarUpdateRequest { Collection = LeftBarCollection.CheckedOut });
        }

        /// <summary>
        /// The input is materialized once so the folder test and the service call see the same
        /// objects.
        /// </summary>
        internal async Task UndoCheckOut(IEnumerable<ObjectDescriptor> undoLockObjects)
        {
            bool canceled = false;
            var objectsToUndo = undoLockObjects.ToList();
            // A confirmation appears only when a non-document is included; choosing cancel sets
            // canceled and skips the whole operation, while documents alone need no confirmation.
            if (objectsToUndo.Any(o => o.Type != ObjectType.Document))
            {
                dialogsService.Value.Confirmation(new ConfirmationParameters
                {
                    Title = CoreTerms.CommandHelper_Title_UndoLockIncludesDirectory,
                    Text = CoreTerms.CommandHelper_Text_WarningUndoingLocks,
                    CancelCallback = () => canceled = true
                });
            }

            if (!canceled)
            {
                var progress = progressHelper.StartProgress();
                try
                {
                    var changesResult = await versionService.UndoCheckOut(objectsToUndo, progress, new UploadHelper(dialogsService.Value, fileSystemHelper));

                    if (changesResult.ChangedObjects.Any())
                    {
                        RefreshCheckedOutObjects(changesResult, false);
                        messageHub.Publish(new LeftBarUpdateRequest { Collection = LeftBarCollection.CheckedOut });

                        Refresh(changesResult);
                    }
                }
                finally
                {
                    progress.Complete();
                }
            }
        }

        /// <summary>
        /// Decides how to present downloaded items. A single document is opened directly when the
        /// preference allows it, and the download dialog is shown for several items, for any
        /// errors, or when auto-open is off. Both can happen: one document with errorFiles = 2 and
        /// the preference on is opened and also listed in the dialog. No changed objects, no errors
        /// and the preference on do nothing.
        /// </summary>
        private void OpenCheckedOutFileOrFolder(VersionResult changedItems, bool checkOut, int errorFiles = 0, string logFilePath = null)
        {
            if (changedItems.ChangedObjects.Count == 1 &&
                changedItems.ChangedObjects[0].Type == ObjectType.Document &&
                preferences.IsRunDefaultApplicationOnFileDownload)
            {
                OpenFile(changedItems.ChangedObjects[0]);
            }

            if (changedItems.ChangedObjects.Count > 1 ||
                errorFiles > 0 ||
                (!preferences.IsRunDefaultApplicationOnFileDownload))
            {
                dialogsService.Value.Open(Dialog.CheckoutOpen, new DownloadFilesParameters
                {
                    CheckOut = checkOut,
                    ListObjectDescriptor = changedItems.ChangedObjects,
                    ErrorFiles = errorFiles,
                    LogFilePath = logFilePath
                });
            }
        }

        /// <summary>
        /// A document that already exists locally is opened as is; only a freshly downloaded file
        /// in editMode is made writable, and a failed download opens nothing. Any other object type
        /// is treated as a folder and shown in the file manager.
        /// </summary>
        private async Task OpenFileOrFolder(ObjectDescriptor objectToOpen, bool editMode)
        {
            if (objectToOpen.Type == ObjectType.Document)
            {
                var filePath = fileSystemHelper.LocalName(objectToOpen);
                var checkFileResult = fileSystemHelper.CheckFile(filePath);

                var success = checkFileResult.Exists;
                if (!checkFileResult.Exists)
                {
                    success = await DownloadFile();
                    if (success && editMode)
                    {
                        fileSystemHelper.SetFileToWritable(filePath);
                    }
                }

                if (success)
                {
                    OpenFile(objectToOpen);
                }
            }
            else
            {
                OpenFolder(objectToOpen);
            }
        }

        /// <summary>
        /// Shared by OpenCheckedOutFileOrFolder and OpenFileOrFolder to open the local copy of one
        /// document.
        /// </summary>
        internal void OpenFile(ObjectDescriptor document)
        {
            var path = fileSystemHelper.LocalName(document);
            // The local path is checked for a known extension: a known one goes to OpenFile
            // and an unknown one to OpenFileWith.
            if (document is not null && applicationService.Value.IsKnowExtension(path))
            {
                applicationService.Value.OpenFile(path);
            } else {
                applicationService.Value.OpenFileWith(path);
            }
        }

        private void OpenFolder(ObjectDescriptor folder)
        {
            var path = fileSystemHelper.LocalName(folder);
            applicationService.Value.ShowInFolder(path);
        }

        /// <summary>
        /// Unlike RequestRefreshForAddedObjects, this passes the objects as ChangedObjects rather
        /// than as a selection.
        /// </summary>
        private void Refresh(VersionResult changesResult)
        {
            messageHub.Publish(new RefreshRequested
            {
                TabId = tabsService.Value.ActiveTabId ?? Guid.Empty,
                ChangedObjects = changesResult.ChangedObjects,
                RefreshTarget = RefreshPanels.ListView
            });
        }

        /// <summary>
        /// Maps each changed path to a ChangedItem carrying isCheckedOut. Recent documents are
        /// updated only when isCheckedOut is false, which both callers in this file pass.
        /// </summary>
        private void RefreshCheckedOutObjects(VersionResult changesResult, bool isCheckedOut)
        {
            var changedObjects = changesResult.ChangedObjects
                .Select(o => new ChangedItem(){Path = o.Path, IsCheckedOut = isCheckedOut})
                .ToList();

            if (!isCheckedOut)
            {
                messageHub.Publish(new AddRecentDocumentsRequest{ DocumentsToAdd = changesResult.ChangedObjects }); 
            }
            
            // The checked-out collection gets a null ChangedObjects list, while favourites receive
            // the per-path state built above.
            messageHub.Publish(new LeftBarUpdateRequest { Collection = LeftBarCollection.CheckedOut, ChangedObjects = null});
            messageHub.Publish(new LeftBarUpdateRequest { Collection = LeftBarCollection.Favourites, ChangedObjects = changedObjects});
        }
    }
}

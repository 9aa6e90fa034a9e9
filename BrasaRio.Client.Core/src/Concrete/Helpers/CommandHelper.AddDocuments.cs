/*
 * Uploads local files and folders into a server folder, with their content read from disk or taken
 * from in-memory streams. AddExistingObjectsWithTagValues drops paths with illegal characters,
 * gathers each selected folder's contents through GetAllObjects, asks for tags and applies at most
 * one rename. It then either stops when CheckExistingObjectsForMerge reports true, or uploads
 * through AddObjects. MergeFolders splits the gathered set into new documents, new folders and
 * changed existing documents. It creates the folders, uploads the new files grouped by parent,
 * then appends versions to the changed documents. One FileOperationHelper collects upload errors
 * per run and is finalized once after uploading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Core.Models.Tags;
using BrasaRio.Localizations.Properties.Client;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Tags;
using BrasaRio.Services.Models.Version;
using BrasaRio.Utils;
using BrasaRio.WebDavClient.Models;

namespace BrasaRio.Client.Core.Concrete.Helpers
{
    public partial class CommandHelper
    {
        /// <summary>
        /// Keys of objectsToAdd are local paths and values carry the server path; matching against
        /// the server is done by Path, so a key is recovered later by searching for its value's
        /// Path. An empty result of new and changed objects ends with an information dialog and no
        /// upload.
        /// </summary>
        private async Task MergeFolders(Dictionary<string, ObjectDescriptor> objectsToAdd,
            ObjectDescriptor destination, Dictionary<string, MemoryStream> filesStreamsToAdd,
            IProgress progress)
        {
            // Folders are copied to a list first, so the loop below does not enumerate the same
            // dictionary it hands to GetAllObjects.
            var folders = objectsToAdd.Where(f => f.Value.Type == ObjectType.Folder).ToList();
            progress?.UpdateTotal(objectsToAdd.Values.Count, CoreTerms.CommandHelper_Text_PreparingMerge, false);

            foreach (var folder in folders)
            {
                progress?.UpdateTotal(objectsToAdd.Values.Count, string.Format(CoreTerms.CommandHelper_Text_PreparingMergeParam, folder.Key), false);
                GetAllObjects(folder, objectsToAdd);
            }

            // Runs after folder contents are gathered, so nested objects are also checked against
            // the server.
            var alreadyExistingObjects = await documentsService.ExistingDocuments(objectsToAdd.Values.ToList());
            var alreadyExistingObjectsPaths = alreadyExistingObjects.Select(o => o.Path).ToList();

            //--create new Files/Folders
            var newFiles = objectsToAdd.Where(f => !alreadyExistingObjectsPaths.Contains(f.Value.Path) && f.Value.Type == ObjectType.Document).ToDictionary(f => f.Key, f => f.Value);
            // Only documents go into existingFilesAndFolders despite its name; existing folders
            // need no action because their contents are merged one by one.
            var newFolders = objectsToAdd.Where(f => !alreadyExistingObjectsPaths.Contains(f.Value.Path) && f.Value.Type == ObjectType.Folder).ToDictionary(f => f.Key, f => f.Value);

            //--update existing Files/Folders - create new version if changed
            var existingFilesAndFolders = objectsToAdd.Where(f =>
                f.Value.Type == ObjectType.Document && alreadyExistingObjectsPaths.Contains(f.Value.Path))
                .ToDictionary(f => f.Key, f => f.Value);
            var changedDocuments = await versionService.FilterChangedDocuments(existingFilesAndFolders, progress);

            if (newFiles.Count == 0 && newFolders.Count == 0 && changedDocuments.Count == 0)
            {
                dialogsService.Value.Information(new InformationParameters{ Title = CoreTerms.CommandHelper_Text_PreparingMergeParam, Text = CoreTerms.CommandHelper_Text_AllFillesHaveBeenAddedToBrasario});
                return;
            }

            var objectsWithTags = new List<ObjectDescriptor>();
            objectsWithTags.AddRange(newFiles.Values.ToList());
            objectsWithTags.AddRange(newFolders.Values.ToList());
            objectsWithTags.AddRange(changedDocuments);

            List<UpdateObjectTags> objectTags;

            try
            {
                // Tags are fetched once for all new and changed objects; a cancelled tag dialog
                // cancels progress and nothing is created or uploaded.
                objectTags = await RetreiveObjectTags(destination, objectsWithTags);
            }
            catch (TaskCanceledException)
            {
                progress?.Cancel();
                return;
            }

            // Folders are created before any file upload so new files have their server parents.
            foreach (var newFolder in newFolders)
            {
                //NOTE: I'm not using folder tags here
                await foldersService.Create(newFolder.Value);
            }

            var uploadHelper = new FileOperationHelper(dialogsService.Value, fileSystemHelper, ClientTerms.FileOperationHelper_UploadOperationName)
            {
                ErrorDialogTitle = ClientTerms.FileOperationHelper_Upload_ErrorTitle,
                ErrorDialogMessage = ClientTerms.FileOperationHelper_Upload_ErrorMessage,
                OperationCompletedMessage =  ClientTerms.FileOperationHelper_Upload_CompleteMessage
            };

            var addedObjects = new List<ObjectDescriptor>();

            // Files are uploaded per parent folder, each group as its own AddObjects call, all
            // sharing uploadHelper so errors are reported together at FinalizeOperation.
            // ConvertToDocumentTags is rerun for every group.
            var directories = newFiles.GroupBy(f => f.Value.Parent).ToList();
            foreach (var directory in directories)
            {
                await AddObjects(directory.Key, directory.ToDictionary(f => f.Key, f => f.Value)
                    , ConvertToDocumentTags(objectTags), filesStreamsToAdd, progress, addedObjects, uploadHelper);
            }
            uploadHelper.FinalizeOperation();

            foreach (var changedDocument in changedDocuments)
            {
                // Each changed document's local path is found by matching server paths. When
                // streams were given, that path must be a key in filesStreamsToAdd; when they are
                // null, a null stream makes AppendNewDocumentVersion read the file from disk.
                var filePath = objectsToAdd.FirstOrDefault(f => f.Value.Path == changedDocument.Path).Key;
                var originalObject = alreadyExistingObjects.FirstOrDefault(f => f.Path == changedDocument.Path);
                await AppendNewDocumentVersion(originalObject, filePath, progress, objectTags,
                    filesStreamsToAdd?[filePath]);
            }
            // Only newly uploaded files are refreshed here; version appends raise their own
            // refresh.
            RequestRefreshForAddedObjects(addedObjects);
        }

        private async Task AddExistingFiles()
        {
            var files = fileSystemHelper.OpenFileFolderDialogAndGetSelected();
            // The target is the selected item only when exactly one folder is selected; any other
            // selection, including none, uploads to the tab's root folder.
            if (ActiveSelection.Count == 1 && ActiveSelection[0].Type == ObjectType.Folder)
            {
                await AddFiles(files, ActiveSelection[0], null, null);
            }
            else
            {
                await AddFiles(files, tabsService.Value.RootFolder, null, null);
            }
        }

        /// <summary>
        /// The dialog returns at once; the new version is appended only later, in the confirm
        /// callback, without tags.
        /// </summary>
        private void AskIfAppendNewVersion(CheckoutableObject document, string filePath, IProgress progress,
            MemoryStream fileContent = null)
        {
            dialogsService.Value.Confirmation(new ConfirmationParameters
                {
                    Title = CoreTerms.CommandHelper_Text_FileAreadyExists,
                    Text = CoreTerms.CommandHelper_Text_AppendNewVersion,
                    ConfirmCallback = async () =>
                        await AppendNewDocumentVersion(document, filePath, progress, null, fileContent)
                }
            );
        }

        /// <summary>
        /// Allows to append new version if document already exists
        /// </summary>
        /// <param name="document"></param>
        /// <param name="filePath"></param>
        /// <param name="progress"></param>
        /// <param name="documentTags"></param>
        /// <param name="fileContent"></param>
        /// <returns></returns>
        public async Task AppendNewDocumentVersion(ObjectDescriptor document, string filePath,
            IProgress progress, List<UpdateObjectTags> documentTags = null, MemoryStream fileContent = null)
        {
            // An in-memory stream takes precedence over the file on disk.
            var content = fileContent ?? fileSystemHelper.ReadFileContent(filePath);
            var result = await versionService.AppendNewVersion(document, content, progress, new UploadHelper(dialogsService.Value, fileSystemHelper), documentTags);
            if (result.ChangedObjects.Any())
            {
                // The list view of the active tab is refreshed only when the service reports
                // changed objects; with no active tab the id is Guid.Empty.
                messageHub.Publish(new RefreshRequested{ TabId = tabsService.Value.ActiveTabId ?? Guid.Empty, RefreshTarget =  RefreshPanels.ListView});
            }
        }

        /// <summary>
        /// True when any of the objects already exists on the server; the user is then told which
        /// ones, and the caller adds nothing.
        /// </summary>
        public async Task<bool> CheckExistingObjects(List<ObjectDescriptor> objectsToCheck, IProgress progress)
        {
            // A null service result counts as no existing objects.
            var existingObjects = await documentsService.ExistingDocuments(objectsToCheck) ?? new List<CheckoutableObject>();
            // After cancellation nothing is shown, but the result still says whether any object
            // exists.
            if (existingObjects.Count == 0 || progress.CancellationToken.IsCancellationRequested)
            {
                return existingObjects.Count > 0;
            }

            // allExists compares counts only, e.g. 3 found of 3 checked gives the short dialog
            // with nothing listed.
            InformAboutExistingObjects(existingObjects, existingObjects.Count == objectsToCheck.Count);
            return true;
        }

        /// <summary>
        /// Tags are asked for the documents that go straight into the destination, whose tag rules
        /// are known there. Documents left in no group (inside new subfolders, or when no prompt
        /// was needed) get the values applied to all, else the values given, so every document is
        /// uploaded. Throws TaskCanceledException when the tag dialog is cancelled.
        /// </summary>
        private async Task<UpdateTagsResult> GetDocumentTagsIfNeeded(ObjectDescriptor destination, List<ObjectDescriptor> objectsToAdd, Dictionary<string, TagValue> tagValues)
        {
            var documents = objectsToAdd.Where(o => o.Type == ObjectType.Document).ToList();
            // Only documents whose parent is the destination itself are shown in the dialog.
            var topDocuments = documents.Where(d => d.Parent.IsEqualsTo(destination.Path)).ToList();
            var result = topDocuments.Any() ? await ShowUpdateTagsDialog(topDocuments, tagValues) : new UpdateTagsResult();

            // A document counts as grouped if any group's Objects list contains it.
            var ungrouped = documents.Where(d => result.ObjectsTags.All(g => !g.Objects.Contains(d))).ToList();
            if (ungrouped.Any())
            {
                // Blank values are dropped; a null values dictionary yields an empty tag list
                // rather than null.
                var values = result.ApplyToAll ? result.ApplyToAllTagValues : tagValues;
                result.ObjectsTags.Add(new ObjectsTags
                {
                    Objects = ungrouped,
                    TagValues = values?.Values.Where(v => !string.IsNullOrWhiteSpace(v.Value?.ToString())).ToList() ?? new List<TagValue>()
                });
            }

            return result;
        }

        private void InformAboutExistingObjects(List<CheckoutableObject> alreadyExistingObjects, bool allExists)
        {
            // Names are listed only in the partial case; when everything exists the text just says
            // nothing will be added.
            var message = new StringBuilder();
            if (!allExists)
            {
                foreach (var obj in alreadyExistingObjects)
                {
                    if (obj.Type == ObjectType.Document)
                        message.AppendLine(fileSystemHelper.DocumentName(obj.Path.ToString()));
                    else if (obj.Type == ObjectType.Folder)
                        message.AppendLine(fileSystemHelper.FolderName(obj.Path.ToString()));
                }
            }

            // E.g. 2 of 5 existing gives the count-formatted title and two names; 1 of 1 gives the
            // single-object title; 4 of 4 gives the all-exist title.
            var title = !allExists ? string.Format(CoreTerms.CommandHelper_Text_FollowingFoldersAlreadyExist, alreadyExistingObjects.Count) :
                (alreadyExistingObjects.Count == 1 ? CoreTerms.CommandHelper_Text_FileFolderAlreadyExist : CoreTerms.CommandHelper_Text_AllFilesFoldersAlreadyExist);

            var text = allExists ? CoreTerms.CommandHelper_Text_NothingBeAdded : message.ToString();

            dialogsService.Value.Information(new InformationParameters{Title = title, ButtonText = CoreTerms.CommandHelper_Button_AbadonAdd, Text = text});
        }

        /// <summary>
        /// Adds existing files and folders into BrasaRio with tagValues
        /// </summary>
        /// <param name="objectsToAdd">Files and folders to add</param>
        /// <param name="destination">Destination folder</param>
        /// <param name="tagValues">Tag values to add</param>
        /// <param name="fileContents">Files are not read from file system but are taken from memory streams</param>
        public async Task<Dictionary<string, TagValue>> AddExistingObjectsWithTagValues(Dictionary<string, ObjectDescriptor> objectsToAdd,
            ObjectDescriptor destination, Dictionary<string, TagValue> tagValues, Dictionary<string, MemoryStream> fileContents = null)
        {
            var uploadHelper = new FileOperationHelper(dialogsService.Value, fileSystemHelper, ClientTerms.FileOperationHelper_UploadOperationName)
            {
                ErrorDialogTitle = ClientTerms.FileOperationHelper_Upload_ErrorTitle,
                ErrorDialogMessage = ClientTerms.FileOperationHelper_Upload_ErrorMessage,
                OperationCompletedMessage = ClientTerms.FileOperationHelper_Upload_CompleteMessage
            };

            //-- check for object with illegal characters
            var illegalObjectsToAdd = objectsToAdd.Where(x => !EncodingHelper.CheckPathIllegalCharacters(x.Value.Path.ToString())).ToList();
            // Each offending object is reported through the upload helper. A false answer aborts
            // the whole add with an empty result. Otherwise the object is removed and the rest
            // continue. Removing is allowed because the offenders were copied to a list.
            if (illegalObjectsToAdd.Any())
            {
                foreach (var iObj in illegalObjectsToAdd)
                {
                    var text = iObj.Value.Type == ObjectType.Document
                        ? ClientTerms.InformationDialog_IllegalCharactersUploadInSingleFile
                        : ClientTerms.InformationDialog_IllegalCharactersUploadInSingleFolder;
                    var result = uploadHelper.HandleException(new IllegalCharactersException(text), iObj.Value);

                    if (result == false)
                        return new Dictionary<string, TagValue>();

                    objectsToAdd.Remove(iObj.Key);
                }
            }

            // When every object was removed, the helper is still finalized so its collected errors
            // are shown.
            if (objectsToAdd.Count == 0)
            {
                uploadHelper.FinalizeOperation();
                return new Dictionary<string, TagValue>();
            }

            var progress = progressHelper.StartProgress();

            progress.Step(CoreTerms.CommandHelper_Text_PreparingFiles);

            var folders = objectsToAdd.Where(f => f.Value.Type == ObjectType.Folder).ToList();
            // The top-level selection is captured before folder contents are added, so only those
            // objects are refreshed at the end.
            var initialObjectsToAdd = objectsToAdd.Select(x => x.Value).ToList();
            foreach (var folder in folders)
                GetAllObjects(folder, objectsToAdd);
            UpdateTagsResult tagsResult;
            try
            {
                tagsResult = await GetDocumentTagsIfNeeded(destination, objectsToAdd.Values.ToList(), tagValues);
            }
            catch (TaskCanceledException)
            {
                progress.Complete();
                return new Dictionary<string, TagValue>();
            }

            // Only the first rename result is applied.
            var renameObject = tagsResult.RenameObjects.FirstOrDefault();
            if (renameObject?.NewName != null && !renameObject.NewName.Equals(renameObject.OldName))
            {
                // With disk content the file is copied beside the original under the new name,
                // overwriting any file there. With streams, the new name itself becomes the key.
                // In both cases the key changes but the descriptor is reused as is.
                var newFilePath = fileContents == null ?
                    fileSystemHelper.GetParentPath(renameObject.Descriptor.Path.ToString()) + "\\" + renameObject.NewName :
                    renameObject.NewName;
                if (fileContents == null)
                {
                    fileSystemHelper.CopyFile(renameObject.Descriptor.Path.ToString(), newFilePath, true);
                }
                else
                {
                    if (fileContents.TryGetValue(renameObject.Descriptor.Path.ToString(), out var fileContent))
                    {
                        // The stream is moved to the new key; Add throws if that key is already
                        // present.
                        fileContents.Add(newFilePath, fileContent);
                        fileContents.Remove(renameObject.Descriptor.Path.ToString());
                    }
                }
                objectsToAdd.Remove(renameObject.Descriptor.Path.ToString());
                objectsToAdd.Add(newFilePath, renameObject.Descriptor);
            }

            // A true result ends the add here; the apply-to-all values are returned as they stand,
            // whatever the ApplyToAll flag says.
            if (await CheckExistingObjectsForMerge(objectsToAdd, destination, fileContents, progress))
            {
                progress.Complete();
                return tagsResult.ApplyToAllTagValues;
            }

            if (progress.CancellationToken.IsCancellationRequested)
                return tagsResult.ApplyToAllTagValues;

            try
            {
                var addedObjects = new List<ObjectDescriptor>();

                // The total counts bytes: documents whose key is an existing local file, plus
                // every stream. E.g. disk files of 100 and 250 bytes and a 50-byte stream give
                // 400.
                var size = objectsToAdd.Where(x => x.Value.Type == ObjectType.Document && File.Exists(x.Key))
                    .Sum(x => fileSystemHelper.FileSize(x.Key));

                if (fileContents != null)
                {
                    size += fileContents.Sum(fileContent => fileContent.Value.Length);
                }

                progress.UpdateTotal(CoreTerms.CommandHelper_Text_PreparingFiles, size, true);

                // objectsToAdd now holds the full gathered set, so uploading starts at the
                // destination and covers nested objects too.
                await AddObjects(destination, objectsToAdd, tagsResult.ObjectsTags,
                    fileContents, progress, addedObjects, uploadHelper);
                uploadHelper.FinalizeOperation();

                // The copy made at the new name is deleted only when content came from disk. Its
                // path is rebuilt from the original path and the new name.
                if (renameObject?.NewName != null && !renameObject.NewName.Equals(renameObject.OldName) && fileContents == null)
                {
                    var fileToRemovePath = fileSystemHelper.GetParentPath(renameObject.Descriptor.Path.ToString()) + "\\" + renameObject.NewName;
                    if (fileToRemovePath != null)
                        fileSystemHelper.RemoveLocalFile(fileToRemovePath);
                }

                // Every uploaded object goes to the recent-documents list; the refresh is limited
                // to the uploaded objects that were also in the original selection.
                messageHub.Publish(new AddRecentDocumentsRequest{DocumentsToAdd  = addedObjects});
                RequestRefreshForAddedObjects(initialObjectsToAdd.Intersect(addedObjects).ToList());
            }
            finally
            {
                // Progress is completed whether the upload succeeds or throws.
                progress.Complete();
            }
            // The apply-to-all values are returned only when the user chose them, so a caller can
            // reuse them for its next add; otherwise the result is empty.
            return tagsResult.ApplyToAll ? tagsResult.ApplyToAllTagValues : new Dictionary<string, TagValue>();
        }


    }
}

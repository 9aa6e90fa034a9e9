/*
 * Command bodies for copying links, downloading, mailing, preparing tag updates and opening
 * dialogs. Downloads wrap versionService.Download in a FileOperationHelper that collects errors
 * and is finalized once the worker task ends, then publish an AddRecentDocumentsRequest through
 * messageHub. The preferences field is filled asynchronously by LoadPreferences and read directly
 * by CanDownload, the download methods and RetreiveObjectTags, so it has to be loaded before any
 * of them runs.
 */
using BrasaRio.Localizations.Properties.Client;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Core.Models.Tags;
using BrasaRio.Services;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Mails;
using BrasaRio.Services.Models.Preferences;
using BrasaRio.Services.Models.Tags;
using BrasaRio.Services.Models.Version;
using BrasaRio.Utils;
using BrasaRio.WebDavClient.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BrasaRio.Client.Core.Concrete.Helpers.Updater;

namespace BrasaRio.Client.Core.Concrete.Helpers
{
    public partial class CommandHelper
    {
        private void CopyToClipboard(bool isUniversal)
        {
            var onClipboard = new List<ClipboardItem>();
            string serverName = context.ServerName;

            // ToList snapshots the selection, so the loop walks a copy.
            foreach (var item in ActiveSelection.ToList())
            {
                string protocol = context.IsConnectionSecure
                    ? "https"
                    : "http";

                // Every type other than Document, not only folders, is looked up by the "folderid"
                // tag.
                string tag = item.Type != ObjectType.Document
                    ? "folderid"
                    : "documentid";

                TagValue tagValue = item.Tags.FirstOrDefault(t => t.Id == tag);

                // When the tag is missing or its value is null, the item's encoded path is used in
                // place of the "/?id=" query.
                string id = tagValue?.Value != null
                    ? $"/?id={tagValue.Value}"
                    : DavPath.CreateEncodedPath(item.Path).ToString();

                string link = isUniversal
                    ? protocol + "://" + serverName + "/x-brasario/" + serverName + id
                    : "x-brasario://" + serverName + id;

                onClipboard.Add(new ClipboardItem(link, item.Name));
            }

            applicationService.Value.CopyLinksToClipboard(onClipboard);

            // After the links are handed to the application service, a general notification is
            // shown that expires after five seconds.
            var message = new ShowNotificationRequested
            {
                Type = NotificationType.General,
                Title = CoreTerms.CommandHelper_Title_ALinkHasBeenCopied,
                ExpirationTime = TimeSpan.FromSeconds(5)
            };

            messageHub.Publish(message);
        }

        /// <summary>
        /// Downloading is offered only while connected, with a non-empty selection and when the
        /// preferences allow it from the menu.
        /// </summary>
        private bool CanDownload()
        {
            return IsConnected && ActiveSelection.Count > 0 && preferences.IsAllowViaMenuOption;
        }

        private async Task DownloadFiles()
        {
            var downloadHelper = new FileOperationHelper(dialogsService.Value, fileSystemHelper, ClientTerms.FileOperationHelper_DownloadOperationName)
            {
                ErrorDialogTitle = ClientTerms.FileOperationHelper_Download_ErrorTitle,
                ErrorDialogMessage = ClientTerms.FileOperationHelper_Download_ErrorMessage,
                OperationCompletedMessage = ClientTerms.FileOperationHelper_Download_CompleteMessage
            };

            // Task.Run moves the download off the calling thread. The DownloadHelper's flag is
            // true only when the overwrite preference is OnlyIfWritable.
            VersionResult changedItems = await Task.Run(async () =>
                 await versionService.Download(ActiveSelection, progressHelper.StartProgress(), new DownloadHelper(dialogsService.Value, fileSystemHelper, preferences.AskOnFileOverwrite == AskOnFileOverwriteType.OnlyIfWritable), downloadHelper, true, null));

            // A null ChangedObjects list counts as nothing changed.
            bool isChangedObjects = changedItems.ChangedObjects?.Any() ?? false;

            // Finalizing runs whatever the result, and before OpenCheckedOutFileOrFolder, which is
            // given the helper's error files and log path.
            downloadHelper.FinalizeOperation();

            if (isChangedObjects)
            {
                OpenCheckedOutFileOrFolder(changedItems, false, downloadHelper.ErrorFiles, downloadHelper.LogFilePath);

                // Keeps only the topmost changed objects, those whose parent is not itself among
                // the changed ones. If folder /A and file /A/b.txt both changed, b.txt is dropped
                // because its parent path /A is in the set, and only /A is sent.
                List<ObjectDescriptor> topmostChangedObjects = changedItems.ChangedObjects
                    .Where(o => changedItems.ChangedObjects.All(a => a.Path != o.Parent.Path))
                    .ToList();

                var addRecentDocumentsRequest = new AddRecentDocumentsRequest { DocumentsToAdd = topmostChangedObjects };

                messageHub.Publish(addRecentDocumentsRequest);
            }
        }

        /// <summary>
        /// Downloads the given document, or else every ObjectDescriptor in the selection, and
        /// returns whether anything changed. Unlike DownloadFiles, it opens nothing and adds every
        /// changed object to the recent list without the topmost filter.
        /// </summary>
        private async Task<bool> DownloadFile(ObjectDescriptor documentToDownload = null)
        {
            var downloadHelper = new FileOperationHelper(dialogsService.Value, fileSystemHelper, ClientTerms.FileOperationHelper_DownloadOperationName)
            {
                ErrorDialogTitle = ClientTerms.FileOperationHelper_Download_ErrorTitle,
                ErrorDialogMessage = ClientTerms.FileOperationHelper_Download_ErrorMessage,
                OperationCompletedMessage = ClientTerms.FileOperationHelper_Download_CompleteMessage
            };

            List<ObjectDescriptor> downloadDocuments = documentToDownload != null
                ? new List<ObjectDescriptor> { documentToDownload }
                : ActiveSelection.OfType<ObjectDescriptor>().ToList();

            VersionResult changedItems = await Task.Run(async () =>
                await versionService.Download(downloadDocuments, progressHelper.StartProgress(), new DownloadHelper(dialogsService.Value, fileSystemHelper, preferences.AskOnFileOverwrite == AskOnFileOverwriteType.OnlyIfWritable), downloadHelper, true, null));

            downloadHelper.FinalizeOperation();

            bool isChangedObjects = changedItems.ChangedObjects?.Any() ?? false;

            if (isChangedObjects)
            {
                var addRecentDocumentsRequest = new AddRecentDocumentsRequest {DocumentsToAdd = changedItems.ChangedObjects};

                messageHub.Publish(addRecentDocumentsRequest);
            }

            return isChangedObjects;
        }

        /// <summary>
        /// Being async void, callers cannot await it, so preferences keeps its previous value until
        /// Load completes.
        /// </summary>
        private async void LoadPreferences()
        {
            preferences = await preferencesService.Load();
        }

        public void ReplaceCompareMenuItem(MenuItem compareMenuItem, MenuItem newMenuItem)
        {
            ObservableCollection<MenuItem> compareSubMenuItems = compareMenuItem?.MenuItems;

            if (compareSubMenuItems == null)
                return;

            // Removes the entry at index 1 and appends the new item at the end, so it becomes the
            // last entry, not the second. At least two entries must exist, or RemoveAt throws.
            compareSubMenuItems.RemoveAt(1);
            compareSubMenuItems.Add(newMenuItem);
        }

        private void MailAsAttachment(IEnumerable<ObjectDescriptor> objectDescriptors)
        {
            var objectsToMail = objectDescriptors.ToList();
            var mailAsAttachment = new MailAsAttachment { ItemsToSend = objectsToMail };

            mailService.Send(mailAsAttachment);
        }

        /// <summary>
        /// Produces one ObjectsTags per input entry, each wrapping a single object with that
        /// entry's tags.
        /// </summary>
        private List<ObjectsTags> ConvertToDocumentTags(List<UpdateObjectTags> objectTagValues)
        {
            List<ObjectsTags> objectsTags = objectTagValues.Select(x => new ObjectsTags
            {
                Objects = new List<ObjectDescriptor> { x.ObjectToUpdate },

                TagValues = x.SetTags
            })
            .ToList();

            return objectsTags;
        }

        private async Task<List<UpdateObjectTags>> RetreiveObjectTags(ObjectDescriptor destinationFolder, List<ObjectDescriptor> documentsToAdd)
        {
            // With the preference off, tags are always collected.
            bool? getTags = !preferences.IsDoNotPromptForCommentsOnInitialUploadIfOtherTags ? true : null;

            if (preferences.IsDoNotPromptForCommentsOnInitialUploadIfOtherTags)
            {
                List<ObjectTag> documentTags = await foldersService.DocumentTags(destinationFolder);

                // Tags are collected only if the folder has some tag other than "DAV:comment", or
                // a required comment tag. The cast runs only for "DAV:comment" tags, because ||
                // stops early otherwise. A folder whose only tag is an optional comment yields an
                // empty list.
                getTags = documentTags.Any(t => t.Id != "DAV:comment" || ((FolderDocumentTag)t).IsRequired);
            }

            // getTags is never null here: it starts as true or is assigned a bool in the branch
            // above.
            return (bool)getTags ? GetObjectTags(documentsToAdd.ToList(), null) : new List<UpdateObjectTags>();
        }

        public void Subscribe(ObjectDescriptor objectDescriptor)
        {
            dialogsService.Value.Open(Models.Dialog.Subscribe, objectDescriptor);
        }

        public void QuickLook(ObjectDescriptor objectDescriptor, string name)
        {
            var quickLookParameters = new QuickLookParameters
            {
                Item = objectDescriptor,
                ItemName = name,
                Show = true
            };

            dialogsService.Value.Open(Models.Dialog.QuickLook, quickLookParameters);
        }

        #region auto updates

        /// <summary>
        /// Opens the update dialog only when the helper reports that an update is available.
        /// </summary>
        public async Task AutoUpdate()
        {
            var isUpdate = await autoUpdateHelper.CheckAvailableUpdateAsync();

            if (isUpdate)
            {
                dialogsService.Value.Open(Models.Dialog.AutoUpdate);
            }
        }

        #endregion
    }
}

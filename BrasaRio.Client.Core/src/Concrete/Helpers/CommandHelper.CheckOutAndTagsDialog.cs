/*
 * Checks out selected objects and builds the tag updates for documents being added. CheckOutAsync
 * runs the version service's check-out inside a progress scope. It sends per-file errors to a
 * FileOperationHelper and overwrite prompts to a DownloadHelper, and refreshes and opens the
 * results only when something changed. ShowUpdateTagsDialog first gathers the folder's tag
 * definitions, then checks whether the supplied tag values already cover every required tag. If
 * they do, those values are used as they are. If not, the tag dialog may collect them, depending
 * on a preference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Core.Models.Tags;
using BrasaRio.Localizations.Properties.Client;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Preferences;
using BrasaRio.Services.Models.Version;
using BrasaRio.WebDavClient.Models;

namespace BrasaRio.Client.Core.Concrete.Helpers
{
	public partial class CommandHelper
	{
		public async Task CheckOutAsync(IEnumerable<ObjectDescriptor> objectsToCheckOut)
		{
			// The progress handle is completed in the finally block, so it ends even when
			// check-out throws.
			var operationProgress = progressHelper.StartProgress();
			try
			{
				var operationCallback = new FileOperationHelper(dialogsService.Value, fileSystemHelper, ClientTerms.FileOperationHelper_CheckOutOperationName);
				// Overwrite prompts are asked only when the preference is OnlyIfWritable. The final true
				// argument is passed to the version service as given.
				var result = await versionService.CheckOut(objectsToCheckOut.ToList(), operationProgress, new DownloadHelper(dialogsService.Value, fileSystemHelper, preferences.AskOnFileOverwrite == AskOnFileOverwriteType.OnlyIfWritable), operationCallback, true);
				// A null result, or one with no changed objects, counts as no change and skips the
				// refresh and open steps below.
				var changed = result != null && result.ChangedObjects.Any();
				// FinalizeOperation runs whether or not anything changed, so collected errors are
				// reported, or written to the log if the user chose that, before any refresh.
				operationCallback.FinalizeOperation();
				if (changed)
				{
					RefreshCheckedOutObjects(result, true);
					Refresh(result);
					OpenCheckedOutFileOrFolder(result, true, 0, null);
				}
			}
			finally
			{
				operationProgress.Complete();
			}
		}

		public async Task<Models.Tags.UpdateTagsResult> ShowUpdateTagsDialog(List<ObjectDescriptor> documentsToAdd, Dictionary<string, Services.Models.Tags.TagValue> tagValues)
		{
			var updateResult = new Models.Tags.UpdateTagsResult();
			// The comment prompt is on by default, and the preference can narrow that below.
			bool promptForComments = !preferences.IsDoNotPromptForCommentsOnInitialUploadIfOtherTags;
			UpdateTagsParameters parameters = null;
			parameters = await PrepareParametersForMultipleOperationsAsync(documentsToAdd, tagValues?.Values.ToList());
			var folderDocumentTags = parameters.FolderDocumentTags;
			if (preferences.IsDoNotPromptForCommentsOnInitialUploadIfOtherTags)
			{
				// With the preference set, the prompt still appears when the folder defines any
				// tag other than DAV:comment, or when any tag is required, DAV:comment included.
				// Example: a folder whose only tag is an optional DAV:comment gives no prompt.
				promptForComments = folderDocumentTags.Any(t => t.Id != "DAV:comment" || t.IsRequired);
			}
			// Supplied values win when every required folder tag has a matching value with
			// non-empty text. With no required tags, any non-empty tagValues dictionary qualifies.
			if (tagValues != null && tagValues.Count > 0 && folderDocumentTags.Where(t => t.IsRequired).All(t => tagValues.Any(v => v.Value.Id == t.Id && !string.IsNullOrEmpty(v.Value.Value?.ToString()))))
			{
				promptForComments = false;
				// Values that are null, blank or whitespace-only are dropped from the tags applied
				// to these documents.
				updateResult.ObjectsTags.Add(new Models.Tags.ObjectsTags
				{
					Objects = documentsToAdd,
					TagValues = tagValues.Values.Where((Services.Models.Tags.TagValue v) => !string.IsNullOrWhiteSpace(v.Value?.ToString())).ToList()
				});
				// The DAV:comment value is also copied into ApplyToAllTagValues, and the
				// ContainsKey check keeps Add from meeting a duplicate key.
				if (!updateResult.ApplyToAllTagValues.ContainsKey("DAV:comment") && tagValues.ContainsKey("DAV:comment"))
				{
					updateResult.ApplyToAllTagValues.Add("DAV:comment", tagValues["DAV:comment"]);
				}
			}
			if (promptForComments)
			{
				// GetObjectTags replaces the result built above entirely. The last argument is
				// true only for two or more documents that are all folders.
				updateResult = GetObjectTags(documentsToAdd.ToList(), tagValues?.Values.ToList(), parameters, documentsToAdd.Count > 1 && documentsToAdd.All((ObjectDescriptor x) => x.Type == ObjectType.Folder));
			}
			return updateResult;
		}
	}
}

/*
 * Decides which server objects join a check-in or undo-checkout batch by comparing their WebDAV
 * properties with the local copies, and records the tag updates that go with them.
 * GetDocumentsProperties fetches the properties in one batch request. CheckObjectForChanges then
 * sorts each found object into the shared CheckInPreparedResult lists, asking the upload callback
 * when the local state calls for a decision. DocumentIsChanged tries the checksum first, then the
 * content length, then the modification time. Tag answers are cached in TagValues so that later
 * objects can reuse them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Tags;
using BrasaRio.Services.Models.Version;
using BrasaRio.WebDavClient.Models;

namespace BrasaRio.Services.Concrete.Internal
{
    /// <summary>
    /// Keeps no per-batch state of its own; everything accumulated during a batch lives in the
    /// CheckInPreparedResult the caller passes in.
    /// </summary>
    public class VersionServiceHelper
    {
        #region Constructors

        public VersionServiceHelper(IContext context, IFileSystemHelper fileSystemHelper,
            FoundObjectParseHelper foundObjectParseHelper, BatchPropertyFindHelper batchPropertyFindHelper)
        {
            this.context = context;
            this.fileSystemHelper = fileSystemHelper;
            this.foundObjectParseHelper = foundObjectParseHelper;
            this.batchPropertyFindHelper = batchPropertyFindHelper;
        }

        #endregion

        #region DI

        private readonly IContext context;
        private readonly IFileSystemHelper fileSystemHelper;
        private readonly FoundObjectParseHelper foundObjectParseHelper;
        private readonly BatchPropertyFindHelper batchPropertyFindHelper;

        #endregion

        internal async Task<Dictionary<string, List<PropertyFound>>> GetDocumentsProperties(
            List<ObjectDescriptor> documents)
        {
            // Requests exactly the properties the other methods here read (checked-out flag,
            // checkout user, checksum, content length, modified dates, composite type, display
            // name) for every document path in a single batch call.
            return await Task.Run(async () =>
                await batchPropertyFindHelper.BatchPropertyFind(documents.Select(x => x.Path).ToList(), Depth.CurrentOnly,
                    new List<PropertyToFind>
                    {
                        PropertiesToFind.CheckedOut,
                        PropertiesToFind.CheckOutUserName,
                        PropertiesToFind.FileModified,
                        PropertiesToFind.LastModified,
                        PropertiesToFind.CompositeFileType,
                        PropertiesToFind.ContentLength,
                        PropertiesToFind.Checksum,
                        PropertiesToFind.DisplayName
                    }));
        }

        internal string GetObjectName(ObjectDescriptor obj)
        {
            try
            {
                // Any exception from name extraction is swallowed and an empty string is returned,
                // so the names in UpdateObjectTags can be empty.
                return obj.Type == ObjectType.Document ? fileSystemHelper.DocumentName(obj.Path.ToString()) : fileSystemHelper.FolderName(obj.Path.ToString());
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        internal bool CheckedOutByCurrentUser(FoundObject foundObject)
        {
            // Only the presence of DAV:checked-out matters, not its value; a missing user property
            // yields null, which never equals a non-null user name.
            return foundObject.FoundProperties.Any(p => p.Id == "DAV:checked-out")
                   && foundObject.FoundProperties
                       .FirstOrDefault(p => p.Id == "BRASARIO:checked-out-user")?.Value?.ToString() == context.UserName;
        }

        internal bool CheckedOut(FoundObject foundObject)
        {
            // Presence alone counts; the property value is not inspected.
            return foundObject.FoundProperties.Any(p => p.Id == "DAV:checked-out");
        }

        /// <summary>
        /// With checkIn false the undo-checkout path runs, where discarding local changes is
        /// offered instead of setting tags.
        /// </summary>
        internal void CheckObjectForChanges(FoundObject foundObject, bool checkIn, bool appendNewVersion,
            bool checkInFolder, IUploadCallback uploadHelper, IProgress progress, CheckInPreparedResult preparedResult, List<ObjectTag> folderTags)
        {
            var checkedObject = new ObjectDescriptor {Path = foundObject.Path};
            if (!IsDocumentOrComposite(foundObject))
            {
                // Folders that are not composite are queued unconditionally and return before any
                // tag handling.
                preparedResult.PreparedObjects.Add(checkedObject);
                return;  //  we never set tags on folder
            }

            var localName = fileSystemHelper.LocalName(checkedObject);
            var checkFileResult = fileSystemHelper.CheckFile(localName);
            // Starting value only; most branches below overwrite it with the outcome of their own
            // decision.
            var setTags = checkIn && appendNewVersion && !checkInFolder;

            if (!checkFileResult.Exists)
            {
                if (checkIn)
                {
                    // A file missing locally during check-in is queued only when a callback
                    // exists, is not set to skip all such files, and the user confirms.
                    if (uploadHelper != null && !uploadHelper.SkipAllNotLocallyFoundFiles && uploadHelper.AskIfCheckInSearchedFile(checkedObject))
                    {
                        preparedResult.PreparedObjects.Add(checkedObject);
                        setTags = true;
                    }
                    else
                    {
                        setTags = false;
                    }
                }
                else preparedResult.PreparedObjects.Add(checkedObject);
            }
            else if (appendNewVersion)
            {
                // checking-in updated document
                preparedResult.PreparedObjects.Add(checkedObject);
                // When a new version is appended, an existing local file counts as changed without
                // any comparison.
                preparedResult.ChangedContentDocuments.Add(checkedObject);
            }
            else if (fileSystemHelper.CannotWriteTo(localName) && !checkFileResult.IsReadonly)
            {
                // checking file for potential actions
                var displayName = foundObject.FoundProperties.FirstOrDefault(p => p.Id == "DAV:displayname")?.Value?.ToString();
                // Reached when the local file exists and is not read-only, yet cannot be written
                // to; without a callback the object is queued without asking.
                if (uploadHelper != null)
                {
                    if (uploadHelper.AskIfDoForLockedObject(checkedObject,
                        displayName,
                        checkIn))
                    {
                        preparedResult.PreparedObjects.Add(checkedObject);
                        setTags = checkIn;
                    }
                }
                else preparedResult.PreparedObjects.Add(checkedObject);
            }
            else
            {
                var documentIsChanged = DocumentIsChanged(foundObject, localName, checkFileResult);
                // Queued when checking in a changed file or undoing checkout on an unchanged one;
                // for example, an unchanged file under undo-checkout is queued with setTags false.
                if ((documentIsChanged && checkIn) || (!documentIsChanged && !checkIn))
                {
                    preparedResult.PreparedObjects.Add(checkedObject);
                    if (documentIsChanged)
                        preparedResult.ChangedContentDocuments.Add(checkedObject);
                    setTags = checkIn;
                }
                else // not Changed && CheckIn || Changed && !CheckIn
                {
                    // In a folder check-in, a mismatched file is simply set aside without asking.
                    if (checkIn && checkInFolder)
                    {
                        preparedResult.NotCheckInObjects.Add(checkedObject);
                    }
                    else if (checkIn)
                    {
                        // && binds tighter than ||, so this reads SetTags || (None && ask). With a
                        // null callback both comparisons are false, AskIfSetTags is never reached,
                        // and setTags stays false.
                        setTags =
                            uploadHelper?.ActionToAll == ActionOnUncheckout.SetTags ||
                            uploadHelper?.ActionToAll == ActionOnUncheckout.None &&
                            uploadHelper.AskIfSetTags(checkedObject);

                        if (setTags) preparedResult.PreparedObjects.Add(checkedObject);
                        else preparedResult.NotCheckInObjects.Add(checkedObject);
                    }
                    else
                    {
                        // Same shape as above: the object is queued only when discarding is chosen
                        // for all or confirmed for this object.
                        if (
                            uploadHelper?.ActionToAll == ActionOnUncheckout.DiscardChanges ||
                            uploadHelper?.ActionToAll == ActionOnUncheckout.None &&
                            uploadHelper.AskIfDiscardChanges(checkedObject, progress))
                            preparedResult.PreparedObjects.Add(checkedObject);

                        if (progress?.CancellationToken.IsCancellationRequested ?? false)
                            return;
                    }
                }
            }

            // checking if tags should be checked-in
            if (!setTags || checkInFolder || uploadHelper == null) return;

            // Cleared when cached folder tag values can be used, which skips asking the user.
            var upload = true;

            // check folder tags values existence
            if (folderTags != null) 
            {
                // Adds a required comment tag to the caller's list, so the addition persists into
                // later calls that share the same list.
                if (folderTags.All(x => x.Id != "DAV:comment"))
                    folderTags.Add(new ObjectTag
                    {
                        Name = "DAV:comment",
                        IsRequired = true
                    });

                // When every required folder tag already has a cached value, the update is built
                // from TagValues without a prompt; otherwise control falls through to the SetTags
                // dialog.
                if (folderTags.Where(x => x.IsRequired).All(t => preparedResult.TagValues.ContainsKey(t.Id)))
                {
                    upload = false;
                    // Old and new names are identical, so only tags change; SetTags keeps just the
                    // cached values whose Id matches a folder tag.
                    var updateTags = new UpdateObjectTags
                    {
                        ObjectToUpdate = checkedObject,
                        NewName = GetObjectName(checkedObject),
                        OldName = GetObjectName(checkedObject),
                        RemoveTags = null,
                        SetTags = preparedResult.TagValues.Values.Where(x => folderTags.Any(y => y.Id == x.Id)).ToList()
                    };

                    preparedResult.UpdateTags.Add(updateTags);
                }
            }

            if (!upload) return;

            // Prompts for this single object; applyToAll reports whether the answers should cover
            // the rest of the batch.
            var newTags = uploadHelper.SetTags(new List<ObjectDescriptor> { checkedObject }, progress, preparedResult,
                false, false, out var applyToAll, preparedResult.InitialDocuments);
            preparedResult.UpdateTags.AddRange(newTags);

            // A true applyToAll means the user's answers apply to the whole batch. Every
            // initial document other than this one is then queued, and the answers are reused
            // through TagValues.
            if (!applyToAll) return;
            preparedResult.IsAppliedToAll = true; // decisions should be applied to all - checkedin folder is last

            // Only this object's path is excluded; with three initial documents, two are added.
            var toUpload = preparedResult.InitialDocuments.Where(obj => obj.Path != checkedObject.Path)
                .ToList();

            if (toUpload.Count > 0) preparedResult.PreparedObjects.AddRange(toUpload);

            // Later answers replace earlier ones for the same Id; the indexer is used for existing
            // keys because Add would throw on a duplicate.
            foreach (var tagValue in newTags.SelectMany(x => x.SetTags))
            {
                if (preparedResult.TagValues.ContainsKey(tagValue.Id))
                    preparedResult.TagValues[tagValue.Id] = tagValue;
                else
                    preparedResult.TagValues.Add(tagValue.Id,tagValue);
            }
        }

        /// <summary>
        /// Any composite-file-type property, whatever its value, makes the object count as a
        /// document.
        /// </summary>
        internal bool IsDocumentOrComposite(FoundObject objectToCheck)
        {
            // if it's composite, we should upload whole folder, so even if it's not changed
            return objectToCheck.Type == FoundObjectType.Document
                   || objectToCheck.FoundProperties.Any(p => p.Id == "composite-file-type");
        }

        internal bool DocumentIsChanged(FoundObject foundObject, string localName,
            CheckFileResult localFileCheck)
        {
            bool result;
            
            // 1. Looking for checksum
            var checksum = foundObjectParseHelper.PropertyStringValue(foundObject.FoundProperties, "BRASARIO:checksum");
            // The checksum comparison wins whenever the server supplies a non-empty checksum.
            if (!string.IsNullOrEmpty(checksum))
                result = fileSystemHelper.DocumentChecksumIsChanged(localName, checksum);
            else
            {
                // 2. Lok for content length
                var contentLength = foundObjectParseHelper.PropertyStringValue(foundObject.FoundProperties, "DAV:getcontentlength");
                if (!string.IsNullOrEmpty(contentLength))
                    result = !(long.Parse(contentLength) == localFileCheck.FileSize);
                else 
                {
                    // 3. Last chance, last modified date
                    DateTimeOffset? localLastModified = localFileCheck.LastModified;
                    var serverFileModified = foundObjectParseHelper.GetServerFileModified(foundObject.FoundProperties);
                    // A lifted comparison: if either date is null the result is false, and equal
                    // times also count as unchanged, so only a strictly newer local file counts as
                    // changed.
                    result = localLastModified > (DateTimeOffset?) serverFileModified;
                }
            }

            return result;
        }

        internal void CompareByLength(NamedObjectDescriptor objectToCheck, string length, long localFileSize,
            ChangesCheckResult result)
        {
            // Same exact-size rule as DocumentIsChanged, but the object goes into one of two
            // result lists; a non-numeric length throws.
            if (long.Parse(length) != localFileSize)
            {
                result.ChangedObjects.Add(objectToCheck);
            }
            else result.UnchangedObjects.Add(objectToCheck);
        }

        internal void CompareByLastModifiedDate(NamedObjectDescriptor objectToCheck,
            List<PropertyFound> foundProperties, DateTimeOffset localLastModified, ChangesCheckResult result)
        {
            var serverFileModified = foundObjectParseHelper.GetServerFileModified(foundProperties);
            // A missing server date compares false, so the object lands in UnchangedObjects.
            if (localLastModified > (DateTimeOffset?) serverFileModified) // we have local file NEWER than the server version
            {
                result.ChangedObjects.Add(objectToCheck);
                return;
            }

            result.UnchangedObjects.Add(objectToCheck);
        }
    }
}

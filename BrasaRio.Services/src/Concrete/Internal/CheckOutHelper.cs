/*
 * Collects server checkout state for a set of objects, decides which local copies a checkout may
 * overwrite, and sorts objects checked out by the current user according to whether their local
 * copy has changed. GetObjectsCheckoutInfo builds a list of ObjectCheckoutInfo in two passes: a
 * child-depth property query per top-level folder, then one batch query for the remaining
 * documents. That list then feeds CheckWritablesFilesForCheckout and GetChangesCheckResult. The
 * overwrite check downloads server content for writable local files and compares it byte by byte.
 * The change check issues one property query per object and classifies each one by checksum, then
 * length, then last-modified date.
 */
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Version;
using BrasaRio.WebDavClient.Models;
using BrasaRio.WebDavClient.Models.ErrorCodes;
using BrasaRio.Localizations.Properties.Services;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Threading;

namespace BrasaRio.Services.Concrete.Internal
{
    /// <summary>
    /// Works against the WebDAV client held by WebDavHelper and the local file system, so every
    /// server query and local file check in this class goes through those two injected helpers.
    /// </summary>
    public class CheckOutHelper
    {
        private readonly WebDavHelper webDavHelper;
        private readonly IFileSystemHelper fileSystemHelper;
        private readonly IContext context;
        private readonly FoundObjectParseHelper foundObjectParseHelper;
        private readonly BatchPropertyFindHelper batchPropertyFindHelper;
        private readonly VersionServiceHelper versionServiceHelper;

        public CheckOutHelper(
            WebDavHelper webDavHelper,
            IFileSystemHelper fileSystemHelper,
            IContext context,
            FoundObjectParseHelper foundObjectParseHelper,
            BatchPropertyFindHelper batchPropertyFindHelper,
            VersionServiceHelper versionServiceHelper)
        {
            this.webDavHelper = webDavHelper;
            this.fileSystemHelper = fileSystemHelper;
            this.context = context;
            this.foundObjectParseHelper = foundObjectParseHelper;
            this.batchPropertyFindHelper = batchPropertyFindHelper;
            this.versionServiceHelper = versionServiceHelper;
        }

        /// <summary>
        /// Get objects checkout info. Is checked out document or not, checked out by username
        /// </summary>
        /// <param name="objects">Objects to check</param>
        /// <param name="progress">Progress representation helper</param>
        internal async Task<List<ObjectCheckoutInfo>> GetObjectsCheckoutInfo(List<ObjectDescriptor> objects, IProgress? progress)
        {
            return 
                await
                    Task.Run(async () =>
                        {
                            var objectsCheckoutInfo = new List<ObjectCheckoutInfo>();
                            // Keeps folders whose parent path is not itself in the input. For
                            // example, with folders /a and /a/b both selected, /a/b is dropped
                            // because its parent /a is listed.
                            var folders = objects.Where(o => o.Type == ObjectType.Folder && objects.All(a => a.Path != o.Parent.Path)).ToList();

                            // The total is one unit per selected folder plus one more, which the
                            // document batch step consumes further down.
                            progress?.UpdateTotal(folders.Count + 1, ServicesTerms.Version_Message_PreparingFiles, true);
                            // Also drops any folder that is a child of another selected folder, so
                            // the same subtree is not queried twice.
                            foreach (var folder in folders.Where(folder => !folders.Any(folder.IsChildOf))) //remove subfolders
                            {
                                // On cancellation the whole method yields null rather than a
                                // partial list.
                                if (progress?.CancellationToken.IsCancellationRequested ?? false)
                                {
                                    return null;
                                }

                                progress?.Step();

                                // Depth.Children returns one found object for each entry under the
                                // folder, and each of them becomes an ObjectCheckoutInfo below.
                                var propertyResult =
                                    await webDavHelper.Client.PropertyFind(
                                        folder.Path,
                                        Depth.Children,
                                        new List<PropertyToFind>
                                        {
                                            PropertiesToFind.CheckedOut,
                                            PropertiesToFind.CheckOutUserName,
                                            PropertiesToFind.LastModified,
                                            PropertiesToFind.FileModified,
                                            PropertiesToFind.ContentLength
                                        });

                                if (propertyResult.Success)
                                {
                                    foreach (var foundObject in propertyResult.FoundObjects)
                                    {
                                        // Checked-out state is the presence of the property in the
                                        // response, not its value.
                                        var isCheckedOut = foundObject.FoundProperties.Any(p => p.Id == "DAV:checked-out");

                                        DownloadingFileInfo? fileInfo = null;
                                        // Download details are prepared only for objects that are
                                        // not checked out; checked-out ones keep a null FileInfo.
                                        if (!isCheckedOut)
                                        {
                                            //prepare additional data for downlading
                                            fileInfo = new DownloadingFileInfo();
                                            // The server file-modified date replaces LastModified
                                            // only when it can be read from the properties;
                                            // otherwise the default stays.
                                            var date = foundObjectParseHelper.GetServerFileModified(foundObject.FoundProperties);
                                            if (date != null)
                                            {
                                                fileInfo.LastModified = date; //override dates
                                            }
                                            // ContentLength is set only when the length string
                                            // parses as a long; a missing or malformed value
                                            // leaves the default.
                                            if (long.TryParse(foundObjectParseHelper.PropertyStringValue(foundObject.FoundProperties, "DAV:getcontentlength"), out var length))
                                            {
                                                fileInfo.ContentLength = length;
                                            }
                                        }

                                        // The username comes from the custom checked-out-user
                                        // property and is null when the server did not return it.
                                        objectsCheckoutInfo.Add(new ObjectCheckoutInfo
                                        {
                                            Path = foundObject.Path,
                                            IsCheckedOut = isCheckedOut,
                                            CheckedOutUsername = foundObject.FoundProperties.FirstOrDefault(p => p.Id == "BRASARIO:checked-out-user")?.Value?.ToString(),
                                            FileInfo = fileInfo
                                        });
                                    }
                                }
                            }

                            // Paths already covered by the folder listings are collected so those
                            // documents are not queried a second time.
                            var folderDocuments = objectsCheckoutInfo.Select(d => d.Path).ToList();
                            // Only documents missing from the folder results are queried
                            // individually, with DavPath equality deciding the match.
                            var startingObjects = objects.Where(d => d.Type == ObjectType.Document && !folderDocuments.Contains(d.Path)).ToList();
                            if (progress?.CancellationToken.IsCancellationRequested ?? false)
                            {
                                return null;
                            }

                            // The batch query is skipped entirely when every document was already
                            // covered, which avoids an empty request.
                            if (startingObjects.Any()) //get details for documents only if list contains some document
                            {
                                var startingPaths = startingObjects.Select(f => f.Path).ToList();
                                var findResults =
                                    await
                                        batchPropertyFindHelper.BatchPropertyFind(
                                            startingPaths,
                                            Depth.CurrentOnly,
                                            new List<PropertyToFind>
                                            {
                                                PropertiesToFind.CheckedOut,
                                                PropertiesToFind.CheckOutUserName,
                                                PropertiesToFind.LastModified,
                                                PropertiesToFind.FileModified,
                                                PropertiesToFind.ContentLength
                                            });

                                // Cancellation is checked again after the batch call, because that
                                // call can take long for many paths.
                                if (progress?.CancellationToken.IsCancellationRequested ?? false)
                                {
                                    return null;
                                }

                                progress?.Step();

                                foreach (var findResult in findResults)
                                {
                                    // An empty property list means the path was not found on the
                                    // server, so no entry is produced for it.
                                    if (!findResult.Value.Any())
                                    {
                                        continue;
                                    }

                                    var isCheckedOut = findResult.Value.Any(v => v.Id == "DAV:checked-out");

                                    DownloadingFileInfo? fileInfo = null;
                                    if (!isCheckedOut)
                                    {
                                        fileInfo = new DownloadingFileInfo();

                                        //prepare additional data for downlading
                                        var date = foundObjectParseHelper.GetServerFileModified(findResult.Value);

                                        if (date != null)
                                        {
                                            fileInfo.LastModified = date; //override dates
                                        }

                                        if (long.TryParse(foundObjectParseHelper.PropertyStringValue(findResult.Value, "DAV:getcontentlength"), out var length))
                                        {
                                            fileInfo.ContentLength = length;
                                        }
                                    }

                                    // The batch result is keyed by a path string, so it is wrapped
                                    // back into a DavPath to match the folder-derived entries.
                                    objectsCheckoutInfo.Add(new ObjectCheckoutInfo
                                    {
                                        Path = new DavPath(findResult.Key),
                                        IsCheckedOut = findResult.Value.Any(p => p.Id == "DAV:checked-out"),
                                        CheckedOutUsername = findResult.Value.FirstOrDefault(p => p.Id == "BRASARIO:checked-out-user")?.Value?.ToString(),
                                        FileInfo = fileInfo
                                    });
                                }
                            }

                            // Completes the progress with the final step and message once both
                            // passes have finished.
                            progress?.Step(ServicesTerms.Version_Message_FilesArePrepared);
                            return objectsCheckoutInfo;
                        }
                    );
        }

        /// <summary>
        /// Check local documents writability
        /// </summary>
        /// <param name="downloadHelper">When not null then overwrite dialog will be shown for readonly documents</param>
        /// <param name="documents">Documents to check</param>
        internal async Task<Dictionary<string, (bool DoOverwrite, bool IsDifferent)>> CheckWritablesFilesForCheckout(
            IDownloadCallback? downloadHelper,
            List<ObjectCheckoutInfo> documents)
        {
            // Keyed by local file name; each value records whether to overwrite and whether the
            // content differed from the server.
            var overriteFiles = new Dictionary<string, (bool DoOverwrite, bool IsDifferent)>();

            // Without a callback, or when it does not ask on overwrite, an empty map is returned
            // and no file is flagged.
            if (downloadHelper?.AskOnOverwrite ?? false)
            {
                var fileCompareTasks = new List<Task<FileCompareTaskResult>>();
                foreach (var document in documents)
                {
                    var localName = fileSystemHelper.LocalName(document);
                    var checkFileResult = fileSystemHelper.CheckFile(localName);

                    // Only existing writable files are compared; missing or read-only files never
                    // appear in the result map.
                    if (checkFileResult.Exists && !checkFileResult.IsReadonly)
                    {
                        fileCompareTasks.Add(AreLocalAndServerFilesEqual(localName, document));
                    }
                }

                // All comparisons run concurrently, and each one downloads the full server
                // content.
                await Task.WhenAll(fileCompareTasks);
                foreach (var fileCompareResult in fileCompareTasks.Where(x => x.Result != null).Select(x => x.Result))
                {
                    // Identical files are marked for overwrite without asking, so the result is
                    // DoOverwrite true and IsDifferent false.
                    var doOverwrite = true;
                    var isDifferent = !fileCompareResult.IsEqual;
                    if (isDifferent)
                    {
                        doOverwrite = AskOnFileOverrite(downloadHelper, fileCompareResult.FileName);
                    }

                    // Dictionary.Add throws on a repeated key, so two documents must not map to
                    // the same local name.
                    overriteFiles.Add(fileCompareResult.FileName, (doOverwrite, isDifferent));
                }
            }

            return overriteFiles;
        }

        /// <summary>
        /// Uses the remembered choice when ActionToAll is set, and shows the dialog only when it is
        /// None; only an Overwrite answer counts as yes.
        /// </summary>
        private bool AskOnFileOverrite(IDownloadCallback downloadHelper, string localName)
        {
            var actionToAll = downloadHelper.ActionToAll == ActionOnOverwrite.None ?
                downloadHelper.ShowDialog(new OverwriteFileParameters { CheckOut = true, FileName = fileSystemHelper.DocumentName(localName) }) :
                downloadHelper.ActionToAll;

            return (actionToAll == ActionOnOverwrite.Overwrite);
        }

        /// <summary>
        /// The result starts as not equal, so a failed open, a failed download or any exception
        /// makes the file count as different.
        /// </summary>
        private async Task<FileCompareTaskResult> AreLocalAndServerFilesEqual(string localName, ObjectDescriptor checkOutObject)
        {
            var fileResult = new FileCompareTaskResult
            {
                FileName = localName,
                IsEqual = false
            };

            FileStream? stream = null;
            GetResult? getResult = null;
            try
            {
                // FileMode.Open throws when the file is missing, and the catch below turns that
                // into a not-equal result.
                stream = new FileStream(localName, FileMode.Open);
                getResult = await webDavHelper.Client.Get(checkOutObject.Path, null);

                if (getResult.Success)
                {
                    // ByteFileCompare closes both streams itself, so the success path needs no
                    // cleanup here.
                    fileResult.IsEqual = ByteFileCompare(getResult.Body, stream);
                }
                else
                {
                    // On an unsuccessful response both the local stream and any returned body are
                    // closed, since no comparison takes ownership of them.
                    stream.Close();
                    getResult.Body?.Close();
                }
            }
            catch
            {
                stream?.Close();
                getResult?.Body?.Close();
            }

            return fileResult;
        }

        /// <summary>
        /// Get changes check result
        /// </summary>
        /// <param name="objectsToCheck">Objects to check</param>
        internal async Task<ChangesCheckResult> GetChangesCheckResult(List<ObjectCheckoutInfo> objectsToCheck)
        {
            // Each object checked out by the current user lands in exactly one of these six lists,
            // chosen by the first test in the loop that applies.
            var result = new ChangesCheckResult
            {
                ChangedObjects = new List<NamedObjectDescriptor>(),
                UnchangedObjects = new List<NamedObjectDescriptor>(),
                NotFoundObjects = new List<NamedObjectDescriptor>(),
                NotFoundLocallyObjects = new List<NamedObjectDescriptor>(),
                CheckedOutFolders = new List<NamedObjectDescriptor>()
            };
            result.LockedObjects = new List<NamedObjectDescriptor>();

            // Objects not checked out, or checked out by someone else, are left out of every list
            // in the result.
            var checkedoutObjectsToCheck = objectsToCheck.Where(x => IsObjectCheckedoutForCurrentUser(x)).ToList();

            // One property query per object, all started at once; WhenAll rethrows if any of them
            // faults.
            var findTasks = checkedoutObjectsToCheck.Select(GetCheckedOutInfoAsync).ToList();
            await Task.WhenAll(findTasks);

            foreach (var objectToCheck in checkedoutObjectsToCheck) 
            {
                //before using list of propertyResults be surely that Foundobject count == ObjectsToCheckCount
                var propertyResult = findTasks.FirstOrDefault(t => t.Result.FoundObjects?.FirstOrDefault()?.Path == objectToCheck.Path);
                if (propertyResult == null)
                {
                    // With no server data available, the display name is derived from the path as
                    // a document name or a folder name.
                    result.NotFoundObjects.Add(new NamedObjectDescriptor { Path = objectToCheck.Path, Name = objectToCheck.Type == ObjectType.Document ? fileSystemHelper.DocumentName(objectToCheck.Path.ToString()) : fileSystemHelper.FolderName(objectToCheck.Path.ToString()) });
                    continue;
                }

                // Only the first found object is used, because Depth.CurrentOnly targets the
                // object itself.
                var foundProperties = propertyResult.Result.FoundObjects[0].FoundProperties;
                var checOutObject = new NamedObjectDescriptor
                {
                    Path = objectToCheck.Path,
                    Name = foundProperties.FirstOrDefault(p => p.Id == "DAV:displayname")?.Value?.ToString()
                };

                //only document or composite can be in local obj storage
                if (!versionServiceHelper.IsDocumentOrComposite(propertyResult.Result.FoundObjects[0]))
                {
                    result.CheckedOutFolders.Add(checOutObject);
                    continue;
                }

                // The checks run in this order: local existence, then readability, then content
                // comparison, and the first failure decides the list.
                var localName = fileSystemHelper.LocalName(objectToCheck);
                var localFileResult = fileSystemHelper.CheckFile(localName);
                if (!localFileResult.Exists)
                {
                    result.NotFoundLocallyObjects.Add(checOutObject);
                    continue;
                }

                // A local file that cannot be read is reported as locked rather than compared.
                if (fileSystemHelper.CannotReadFrom(localName))
                {
                    result.LockedObjects.Add(checOutObject);
                    continue;
                }

                // A server checksum takes precedence over length and date because it reflects the
                // actual content.
                var serverChecksum = foundObjectParseHelper.PropertyStringValue(foundProperties, "BRASARIO:checksum");
                if (!string.IsNullOrEmpty(serverChecksum))
                {
                    CompareByChecksum(checOutObject, localName, serverChecksum, result);
                    continue;
                }

                // Without a checksum, a length comparison is used when the server returned a
                // content length.
                var serverLength = foundObjectParseHelper.PropertyStringValue(foundProperties, "DAV:getcontentlength");
                if (!string.IsNullOrEmpty(serverLength))
                {
                    versionServiceHelper.CompareByLength(checOutObject, serverLength, localFileResult.FileSize, result);
                    continue;
                }

                // When neither checksum nor length is available, the last-modified dates decide
                // whether the object changed.
                versionServiceHelper.CompareByLastModifiedDate(checOutObject, foundProperties, localFileResult.LastModified, result);
            }

            return result;
        }

        /// <summary>
        /// Uses ordinal, case-sensitive string equality against the current context user name.
        /// </summary>
        private bool IsObjectCheckedoutForCurrentUser(ObjectCheckoutInfo o)
        {
            return o.IsCheckedOut && o.CheckedOutUsername == context.UserName;
        }

        /// <summary>
        /// Both streams must support Length; if one does not, the exception reaches the caller's
        /// catch and the result is not equal.
        /// </summary>
        private bool ByteFileCompare(Stream stream1, Stream stream2)
        {
            if (stream1.Length != stream2.Length)
            {
                stream1.Close();
                stream2.Close();
                return false;
            }

            // The loop reads byte pairs until they differ or both streams end. For example, AB
            // against AC stops at the pair B and C and returns false, while AB against AB ends on
            // -1 and -1 and returns true.
            int file1byte, file2byte;
            do
            {
                //Read the next byte from each file
                file1byte = stream1.ReadByte();
                file2byte = stream2.ReadByte();
            }
            while ((file1byte == file2byte) && (file1byte != -1));
            //End the loop if a difference is found, or if the end of the file is reached

            //Close the file streams
            stream1.Close();
            stream2.Close();

            //A difference was found, if the last read bytes are different
            return (file1byte - file2byte) == 0;
        }

        /// <summary>
        /// Delegates the checksum comparison to the file system helper and places the object in the
        /// changed or unchanged list accordingly.
        /// </summary>
        private void CompareByChecksum(NamedObjectDescriptor objectToCheck, string localName, string serverChecksum, ChangesCheckResult result)
        {
            if (fileSystemHelper.DocumentChecksumIsChanged(localName, serverChecksum))
            {
                result.ChangedObjects.Add(objectToCheck);
            }
            else
            {
                result.UnchangedObjects.Add(objectToCheck);
            }
        }

        /// <summary>
        /// Requests the display name, checksum and content length used directly by the change
        /// check, plus the date and type properties that the version helper reads.
        /// </summary>
        private Task<PropertyFindResult> GetCheckedOutInfoAsync(ObjectCheckoutInfo objectCheckoutInfo)
        {
            return webDavHelper.Client.PropertyFind(
                objectCheckoutInfo.Path,
                Depth.CurrentOnly,
                new List<PropertyToFind>
                {
                    PropertiesToFind.FileModified,
                    PropertiesToFind.LastModified,
                    PropertiesToFind.CompositeFileType,
                    PropertiesToFind.ContentLength,
                    PropertiesToFind.Checksum,
                    PropertiesToFind.DisplayName
                });
        }
    }
}

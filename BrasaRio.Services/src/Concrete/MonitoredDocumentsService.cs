/*
 * Compares monitored local files with a WebDAV server to sort documents into changed, newly added
 * and renamed before check-in. It also keeps the list of paths awaiting a first check-in, stored
 * in the UI preferences file. Each public method wraps its work in optional tracing: a
 * ServiceException is rethrown as is, and any other exception goes to HandleException, after which
 * null is returned. CheckDocumentsForCheckIn converts local paths to server names and hashes the
 * local files, then CheckDocuments reads the parent folder's children in one query and classifies
 * each path. ListAwaitingAddDocuments and CheckAddedExistingFiles reconcile that stored list with
 * what now exists on the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Concrete.Internal;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Version;
using BrasaRio.WebDavClient.Models;
using BrasaRio.WebDavClient.Models.ErrorCodes;

namespace BrasaRio.Services.Concrete
{
    public class MonitoredDocumentsService : BaseService, IMonitoredDocumentsService
    {
        private readonly WebDavHelper webDavHelper;
        private readonly IFileSystemHelper fileSystemHelper;
        private readonly IContext context;

        /// <summary>
        /// Filled with the calling method's name to label the trace and the error scope, e.g.
        /// "MonitoredDocumentsService.ListAwaitingAddDocuments".
        /// </summary>
        private const string ScopePrefix = "MonitoredDocumentsService.{0}";
        private readonly SearchHelper searchHelper;
        private readonly UiPreferencesHelper uiPreferencesHelper;
        private readonly FoundObjectParseHelper foundObjectParseHelper;
        private readonly IFoldersService foldersService;

        public MonitoredDocumentsService(WebDavHelper webDavHelper, IFileSystemHelper fileSystemHelper, IContext context, ILogger logger, SearchHelper searchHelper, UiPreferencesHelper uiPreferencesHelper, FoundObjectParseHelper foundObjectParseHelper, IFoldersService foldersService) : base(context, logger)
        {
            this.webDavHelper = webDavHelper;
            this.fileSystemHelper = fileSystemHelper;
            this.context = context;
            this.searchHelper = searchHelper;
            this.uiPreferencesHelper = uiPreferencesHelper;
            this.foundObjectParseHelper = foundObjectParseHelper;
            this.foldersService = foldersService;
        }

        /// <summary>
        /// localPaths must not be empty, because First() and serverPaths[0] throw otherwise and the
        /// call then ends in HandleException. Only the parent folder of the first path is queried
        /// on the server, so every path is judged against that one folder's children.
        /// </summary>
        public async Task<MonitoredDocumentsCheckResult> CheckDocumentsForCheckIn(List<MonitoredPath> localPaths, bool isDriveEnabled)
        {
            var scope = string.Format(ScopePrefix, "CheckDocumentsForCheckIn");
            try
            {
                System.Diagnostics.Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, "Check monitored files " + string.Join(",", localPaths));
                }

                var checkResult = new MonitoredDocumentsCheckResult()
                {
                    ChangedFolder = ChangedFolder(localPaths.First().NewPath),
                    AddedDocuments = new List<MonitoredDocumentDescriptor>(),
                    ChangedDocuments = new List<ChangedDocumentDescriptor>(),
                    RenamedDocuments = new List<MonitoredDocumentDescriptor>()
                };

                // Keyed by server name so CheckDocuments can look up entries by
                // MonitoredPath.NewPath after conversion. A missing local file maps to an empty
                // checksum, which later marks the document as locally removed. Two local paths
                // with the same server name make ToDictionary throw.
                var localChecksumsByPath = localPaths.ToDictionary(
                    path => fileSystemHelper.ServerName(path.NewPath), path =>
                        fileSystemHelper.CheckFile(path.NewPath).Exists
                            ? fileSystemHelper.FileChecksum(path.NewPath)
                            : string.Empty
                    );

                var serverPaths = new List<MonitoredPath>();
                // A null OldPath stays null, which CheckAddedDocuments reads as "not renamed".
                localPaths.ForEach(path => serverPaths.Add(new MonitoredPath
                {
                    NewPath = fileSystemHelper.ServerName(path.NewPath),
                    OldPath = path.OldPath != null ? fileSystemHelper.ServerName(path.OldPath) : null
                }));

                // Same folder as ChangedFolder, but derived from the already converted server
                // path.
                var folder = new ObjectDescriptor { Path = new DavPath(serverPaths[0].NewPath) }.Parent;
                await CheckDocuments(serverPaths, localChecksumsByPath, folder, checkResult, isDriveEnabled);

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }

                return checkResult;
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception ex)
            {
                HandleException(scope, ex);
                return null;
            }
        }

        public async Task<List<ObjectDescriptor>> CheckAddedExistingFiles(List<ObjectDescriptor> addedFiles)
        {
            var scope = string.Format(ScopePrefix, "CheckAddedExistingFiles");
            try
            {
                System.Diagnostics.Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, "Check added existing files " + string.Join(",", addedFiles));
                }

                // Lookups run concurrently, one per file. Only the display name is requested,
                // because what matters is whether the server finds the object at all.
                var existing = await Task.WhenAll(addedFiles.Select(obj => webDavHelper.Client.PropertyFind(obj.Path, Depth.CurrentOnly, new List<PropertyToFind>()
                {
                    PropertiesToFind.DisplayName
                })));

                // Failed lookups are dropped. A successful lookup that returns no object yields an
                // empty string, so the list can hold empty entries; WhenAll keeps input order, and
                // this filter preserves it.
                var alreadyAddedPaths = existing
                    .Where(p => p.Success)
                    .Select(p => p.FoundObjects?.FirstOrDefault()?.Path.ToString() ?? string.Empty)
                    .ToList();
                // The stored list is rewritten only when at least one file was actually found on
                // the server.
                if (alreadyAddedPaths.Any(path => !string.IsNullOrEmpty(path)))
                {
                    await SaveRemovedDocumentsPaths(alreadyAddedPaths);
                }

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }

                // One descriptor per successful lookup, including any built from an empty path.
                return alreadyAddedPaths.Select(path => new ObjectDescriptor { Path = new DavPath(path) }).ToList();
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception ex)
            {
                HandleException(scope, ex);
                return null;
            }
        }

        public async Task<List<MonitoredDocumentDescriptor>> ListAwaitingAddDocuments()
        {
            var scope = string.Format(ScopePrefix, "ListAwaitingAddDocuments");
            try
            {
                System.Diagnostics.Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope);
                }

                var addedDocumentsResult = new List<MonitoredDocumentDescriptor>();
                var savedDocumentPaths = new List<string>();

                var uiPreferences = await uiPreferencesHelper.Load();

                if (uiPreferences.AwaitingFirstCheckInPaths?.Any() == true)
                {
                    // Each stored path is checked on the server. Those that now exist have been
                    // checked in and are dropped by the RemoveAll below, which uses an exact,
                    // case-sensitive match against the path string the server returns.
                    var existing = await Task.WhenAll(uiPreferences.AwaitingFirstCheckInPaths.Select(p =>
                        webDavHelper.Client.PropertyFind(new DavPath(p), Depth.CurrentOnly,
                            new List<PropertyToFind>()
                            {
                                PropertiesToFind.DisplayName
                            })));

                    var alreadyAddedPaths = existing
                        .Where(p => p.Success)
                        .Select(p => p.FoundObjects?.FirstOrDefault()?.Path.ToString() ?? string.Empty)
                        .ToList();
                    uiPreferences.AwaitingFirstCheckInPaths.RemoveAll(p => alreadyAddedPaths.Contains(p));

                    savedDocumentPaths.AddRange(uiPreferences.AwaitingFirstCheckInPaths);
                }

                // Server-style paths of local files that sit in checked-out folders but do not
                // exist on the server yet.
                var monitoredAddedDocuments = await MonitoredAddedDocuments();

                // Stored paths already found by the folder scan are skipped to avoid duplicates.
                // Stored paths whose local file is gone are dropped, so they also disappear from
                // the list saved below.
                List<ObjectDescriptor> savedDocuments = savedDocumentPaths
                    .Select(path => new ObjectDescriptor { Path = new DavPath(path) })
                    .Where(document =>
                        !monitoredAddedDocuments.Contains(document.Path.ToString()) &&
                        fileSystemHelper.CheckFile(fileSystemHelper.LocalName(document)).Exists)
                    .ToList();

                // One sequential server lookup per parent folder. A parent that is missing on the
                // server means the document arrived with a whole new folder.
                var newFolders = new List<ObjectDescriptor>();
                foreach (var parentFolder in savedDocuments.Select(document => document.Parent).Distinct())
                {
                    if (await FolderNotExists(parentFolder))
                    {
                        newFolders.Add(parentFolder);
                    }
                }

                foreach (var document in monitoredAddedDocuments.Select(path => new ObjectDescriptor { Path = new DavPath(path) }).Concat(savedDocuments))
                {
                    // The first missing folder that contains the document. FindNewFolderRoot then
                    // climbs to the topmost missing ancestor, which lets the caller create the
                    // folder chain from that point.
                    var newFolder = newFolders.FirstOrDefault(folder => document.IsChildOf(folder));
                    addedDocumentsResult.Add(new MonitoredDocumentDescriptor
                    {
                        Path = document.Path,
                        Name = fileSystemHelper.DocumentName(document.Path.ToString()),
                        IsFromNewFolder = newFolder != null,
                        NewFolderParent = newFolder != null ? await FindNewFolderRoot(newFolder) : null,
                    });
                }

                // Replaces the stored list with exactly the reported documents, so paths checked
                // in or deleted locally stop being tracked.
                uiPreferences.AwaitingFirstCheckInPaths = new List<string>(addedDocumentsResult.Select(d => d.Path.ToString()));
                await uiPreferencesHelper.SaveToFile(uiPreferences);

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }

                return addedDocumentsResult;
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception ex)
            {
                HandleException(scope, ex);
                return null;
            }
        }

        /// <summary>
        /// Each checked-out document is mapped to its parent folder, while checked-out folders are
        /// used as they are. Each folder that exists locally is listed, and hidden or temporary
        /// files are skipped. Files that are not checked-out objects and that the server cannot
        /// find are returned. Example: with /a/x.docx checked out and local files x.docx and y.docx
        /// in /a, only /a/y.docx is returned, and only if the server does not know it.
        /// </summary>
        private async Task<IList<string>> MonitoredAddedDocuments()
        {
            var checkedOutObjects = await searchHelper.GetCheckoutToMeObjects();
            var monitoredDocuments = checkedOutObjects
                .Select(obj => obj.Type == ObjectType.Document ? obj.Parent : obj)
                .Select(obj => fileSystemHelper.LocalName(obj))
                .Distinct()
                .Where(localPath => fileSystemHelper.CheckFolder(localPath))
                .Select(folderLocalPath => fileSystemHelper.ListFolderFiles(folderLocalPath))
                .SelectMany(localFilePath => localFilePath)
                .Where(p =>
                {
                    var fileInfo = new FileInfo(p);
                    return
                        !fileInfo.Attributes.HasFlag(FileAttributes.Hidden) &&
                        !fileInfo.Attributes.HasFlag(FileAttributes.Temporary);
                })
                .ToList();

            var notCheckedOutPaths = monitoredDocuments.Select(f => fileSystemHelper.ServerName(f))
                .Where(
                    path => checkedOutObjects.All(c => c.Path.ToString() != path))
                .ToList();

            // All lookups start here, and the WhenAll below waits for them, so reading Result
            // afterwards does not block.
            var properties = notCheckedOutPaths.Select(path =>
                webDavHelper.Client.PropertyFind(new DavPath(path), Depth.CurrentOnly,
                    new List<PropertyToFind>()
                    {
                        PropertiesToFind.DisplayName
                    })).ToList();

            await Task.WhenAll(properties);


            var existingPaths = properties
                .Where(p => p.Result.Success)
                .Select(p => p.Result.FoundObjects?.FirstOrDefault()?.Path)
                .ToList();

            // Compared as DavPath values, not as raw strings.
            var result = notCheckedOutPaths.Where(p => !existingPaths.Contains(new DavPath(p))).ToList();
            return result;
        }

        /// <summary>
        /// Issues a single Depth.Children query on the folder. A NotFound answer means the folder
        /// itself is new; any other failure is raised through ThrowPropertiesFindException.
        /// </summary>
        private async Task CheckDocuments(List<MonitoredPath> serverPaths, Dictionary<string, string> localChecksumsByPath,
            ObjectDescriptor folder, MonitoredDocumentsCheckResult checkResult, bool isDriveEnabled)
        {
            var folderProperties = await webDavHelper.Client.PropertyFind(folder.Path, Depth.Children, new List<PropertyToFind>()
            {
                PropertiesToFind.DisplayName,
                PropertiesToFind.CheckedOut,
                PropertiesToFind.CheckOutUserName,
                PropertiesToFind.Checksum, 
                PropertiesToFind.FileModified,
                PropertiesToFind.LastModified,
            });

            if (!folderProperties.Success)
            {
                if (folderProperties.ErrorCode != PropertyFindErrorCode.NotFound)
                {
                    ThrowPropertiesFindException(folderProperties.ErrorCode, folder.Path.ToString());
                }
            }

            if (folderProperties.Success)
            {
                // A child counts as checked out whenever the DAV:checked-out property is present.
                // The checkout user falls back to an empty string, so it never equals a real user
                // name.
                var checkoutInfo = folderProperties.FoundObjects.Select(o =>
                    {
                        var checkOutInfo = new ObjectCheckoutInfo
                        {
                            Path = o.Path,
                            CheckedOutUsername = o.FoundProperties
                                .FirstOrDefault(p => p.Id == "BRASARIO:checked-out-user")?.Value?.ToString() ?? string.Empty,
                            IsCheckedOut = o.FoundProperties
                                .Any(p => p.Id == "DAV:checked-out")
                        };
                        return new { CheckOutInfo = checkOutInfo, LocalName = fileSystemHelper.LocalName(new ObjectDescriptor { Path = o.Path }), o.FoundProperties};
                    }).ToList();
                // Only requested paths that already exist on the server are checked for local
                // changes.
                checkoutInfo
                    .Where(c => serverPaths.Select(n => new DavPath(n.NewPath)).Contains(c.CheckOutInfo.Path))
                    .ToList()
                    .ForEach(c => CheckChangedDocuments(c.CheckOutInfo, c.FoundProperties, c.LocalName, checkResult));

                var checkedOutDocuments =
                    checkoutInfo.Where(document => DocumentCheckedOutByCurrentUser(document.CheckOutInfo));

                // If nothing in the folder is checked out by the current user and drive mode is
                // off, no added documents are reported. This return also skips saving to the
                // stored list.
                if (!checkedOutDocuments.Any() && !isDriveEnabled)
                {
                    return;
                }

                // Requested paths the server does not list as children are new documents. Here
                // they are compared as raw strings with NewPath, and a missing or empty checksum
                // marks them as locally removed.
                serverPaths.Where(p => folderProperties.FoundObjects.All(o => o.Path.ToString() != p.NewPath)).ToList()
                .ForEach(path => 
                    CheckAddedDocuments(path.NewPath, path.OldPath, !localChecksumsByPath.ContainsKey(path.NewPath) || string.IsNullOrEmpty(localChecksumsByPath[path.NewPath]), checkResult));
            }
            else if (isDriveEnabled)
            {
                // The folder is missing on the server and drive mode is on, so every file in the
                // local folder is reported as added, tied to the topmost missing folder. If the
                // local folder is absent, nothing is added.
                var localFolder = fileSystemHelper.LocalName(folder);
                if (Directory.Exists(localFolder))
                {
                    var addedDocuments = fileSystemHelper.ListFiles(localFolder);
                    var rootFolder = await FindNewFolderRoot(folder);
                    addedDocuments.ForEach(path =>
                        checkResult.AddedDocuments.Add(new MonitoredDocumentDescriptor
                        {
                            Path = new DavPath(
                                fileSystemHelper.ServerDocumentPath(path, folder.Path.ToString())),
                            Name = fileSystemHelper.DocumentName(path),
                            IsLocallyRemoved = false,
                            IsFromNewFolder = true,
                            NewFolderParent = rootFolder
                        }));
                }
            }

            // Added documents are merged into the stored list so later ListAwaitingAddDocuments
            // calls still see them.
            if (checkResult.AddedDocuments.Any())
            {
                await SaveAddedDocumentsPaths(checkResult.AddedDocuments);
            }
        }

        /// <summary>
        /// Walks up while the parent is missing on the server and returns the highest missing
        /// folder, named after its local folder. Example: with /a present and /a/b and /a/b/c
        /// missing, a call for /a/b/c recurses to /a/b, finds /a present, and returns /a/b. A
        /// folder without a parent yields null.
        /// </summary>
        private async Task<NamedObjectDescriptor> FindNewFolderRoot(ObjectDescriptor folder)
        {
            if (folder.Parent != null)
            {
                return await FolderNotExists(folder.Parent)
                    ? await FindNewFolderRoot(folder.Parent)
                    : new NamedObjectDescriptor
                    {
                        Name = fileSystemHelper.FolderName(fileSystemHelper.LocalName(folder)),
                        Path = folder.Path
                    };
            }

            return null;
        }

        /// <summary>
        /// An empty property list is enough to test existence. Only NotFound counts as missing; any
        /// other error returns false, so the folder is treated as existing.
        /// </summary>
        private async Task<bool> FolderNotExists(ObjectDescriptor folder)
        {
            var result = await webDavHelper.Client.PropertyFind(folder.Path, Depth.CurrentOnly, new List<PropertyToFind>()
            {
            });

            return !result.Success && result.ErrorCode == PropertyFindErrorCode.NotFound;
        }

        /// <summary>
        /// Only documents checked out by the current user are reported. IsLocallyChanged is false
        /// when the local file is gone, so the check never reads a missing file.
        /// </summary>
        private void CheckChangedDocuments(ObjectCheckoutInfo checkoutInfo, List<PropertyFound> documentProperties, string localName, MonitoredDocumentsCheckResult checkResult)
        {
            if (DocumentCheckedOutByCurrentUser(checkoutInfo))
            {
                var localFileExists = fileSystemHelper.CheckFile(localName).Exists;
                var changedDocumentDescriptor = new ChangedDocumentDescriptor
                {
                    Path = checkoutInfo.Path,
                    IsLocallyChanged = localFileExists && FileIsChanged(documentProperties, localName)
                };

                checkResult.ChangedDocuments.Add(changedDocumentDescriptor);
            }
        }

        /// <summary>
        /// A server checksum, when present, decides the result on its own. Otherwise the file
        /// counts as changed only when the server reports a modification time and the local
        /// LastModified is later: a local 10:05 against a server 10:00 means changed, and no server
        /// time means unchanged.
        /// </summary>
        private bool FileIsChanged(
            List<PropertyFound> documentProperties,
            string localName)
        {
            var serverChecksum = foundObjectParseHelper.PropertyStringValue(documentProperties, "BRASARIO:checksum");
            if (!String.IsNullOrEmpty(serverChecksum))
            {
                return fileSystemHelper.DocumentChecksumIsChanged(localName, serverChecksum);
            }

            var localFile = fileSystemHelper.CheckFile(localName);
            var serverModifiedDateTime = foundObjectParseHelper.GetServerFileModified(documentProperties);
            var localModifiedDateTime = localFile.LastModified;
            var serverModifiedTimeOffset = (DateTimeOffset?)serverModifiedDateTime;
            return serverModifiedTimeOffset != null && localModifiedDateTime > serverModifiedTimeOffset;
        }

        private bool DocumentCheckedOutByCurrentUser(ObjectCheckoutInfo checkoutInfo)
        {
            // An ordinal, case-sensitive comparison with the context user name.
            return checkoutInfo.IsCheckedOut && checkoutInfo.CheckedOutUsername == context.UserName;
        }

        /// <summary>
        /// A renamed document is listed twice: its new path under added documents and its old path
        /// under renamed documents, both with the same locally-removed flag.
        /// </summary>
        private void CheckAddedDocuments(string path, string oldPath, bool locallyRemoved, MonitoredDocumentsCheckResult checkResult)
        {
            checkResult.AddedDocuments.Add(new MonitoredDocumentDescriptor
            {
                Path = new DavPath(path),
                Name = fileSystemHelper.DocumentName(path),
                IsLocallyRemoved = locallyRemoved
            });

            if (oldPath != null)
            {
                checkResult.RenamedDocuments.Add(new MonitoredDocumentDescriptor
                {
                    Path = new DavPath(oldPath),
                    Name = fileSystemHelper.DocumentName(oldPath),
                    IsLocallyRemoved = locallyRemoved
                });
            }
        }

        /// <summary>
        /// Appends only paths not already stored, using the default case-sensitive string
        /// comparison; Except also removes duplicates within the new batch. An empty or null list
        /// is simply replaced.
        /// </summary>
        private async Task SaveAddedDocumentsPaths(List<MonitoredDocumentDescriptor> addedDocuments)
        {
            var uiPreferences = await uiPreferencesHelper.Load();
            if (uiPreferences.AwaitingFirstCheckInPaths?.Any() == true)
            {
                uiPreferences.AwaitingFirstCheckInPaths.AddRange(addedDocuments.Select(d => d.Path.ToString()).Except(uiPreferences.AwaitingFirstCheckInPaths));
            }
            else
            {
                uiPreferences.AwaitingFirstCheckInPaths = new List<string>(addedDocuments.Select(d => d.Path.ToString()));
            }

            await uiPreferencesHelper.SaveToFile(uiPreferences);
        }

        /// <summary>
        /// Despite its name, the argument holds paths found on the server. They are removed from
        /// the stored list ignoring case, and the preferences are saved even when nothing matched.
        /// </summary>
        private async Task SaveRemovedDocumentsPaths(List<string> addedDocuments)
        {
            var uiPreferences = await uiPreferencesHelper.Load();
            if (uiPreferences.AwaitingFirstCheckInPaths?.Any() == true)
            {
                uiPreferences.AwaitingFirstCheckInPaths.RemoveAll(file => addedDocuments.Any(added => String.Compare(added, file, StringComparison.OrdinalIgnoreCase) == 0));
            }

            await uiPreferencesHelper.SaveToFile(uiPreferences);
        }

        private ObjectDescriptor ChangedFolder(string folderDocumentPath)
        {
            // The server-side parent of the document path.
            return new ObjectDescriptor { Path = new DavPath(fileSystemHelper.ServerName(folderDocumentPath)) }.Parent;
        }

        /// <summary>
        /// True when the folder is missing on the server or when any returned object carries
        /// DAV:checked-out. Errors other than NotFound are raised through
        /// ThrowPropertiesFindException.
        /// </summary>
        async Task<bool> FolderIsIgnored(ObjectDescriptor folder)
        {
            bool ignoreFolder = false;
            var properties = await webDavHelper.Client.PropertyFind(folder.Path, Depth.CurrentOnly, new List<PropertyToFind>()
            {
                PropertiesToFind.CheckedOut,
            });

            if (!properties.Success)
            {
                if (properties.ErrorCode == PropertyFindErrorCode.NotFound)
                {
                    ignoreFolder = true;
                }
                else
                {
                    ThrowPropertiesFindException(properties.ErrorCode, folder.Path.ToString());
                }
            }

            if (properties.Success)
            {
                ignoreFolder = properties.FoundObjects.Any(p => p.FoundProperties.Any(a => a.Id == "DAV:checked-out"));
            }

            return ignoreFolder;
        }
    }
}

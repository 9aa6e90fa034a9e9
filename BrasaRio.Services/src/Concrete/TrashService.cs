/*
 * Manages a per-user trash folder on a WebDAV server: moving objects into it, restoring them,
 * checking restores for conflicts, deleting objects for good and emptying the trash. A trashed
 * object keeps its full path below /Trash/<user>, so MoveTo prepends that root and RestoredPath
 * strips it again. The public operations share one frame: optional tracing with a stopwatch,
 * ServiceExceptions rethrown unchanged, and other exceptions passed to the base HandleException.
 * Those that change the server end in a finally block that updates the recent-documents and
 * favorites helpers for whatever was actually moved or deleted. RestoreFrom, MoveTo and Delete
 * check the progress cancellation token between items.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Concrete.Internal;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models;
using BrasaRio.WebDavClient.Models;
using BrasaRio.WebDavClient.Models.ErrorCodes;
using Serilog;
using DeleteResult = BrasaRio.Services.Models.DeleteResult;

namespace BrasaRio.Services.Concrete
{
    public class TrashService : BaseService, ITrashService
    {
        /// <summary>
        /// Formatted with a method name to give each trace and error scope, e.g.
        /// "TrashService.MoveTo".
        /// </summary>
        private const string ScopePrefix = "TrashService.{0}";
        /// <summary>
        /// Source of the current user name, from which every trash and home path below is built.
        /// </summary>
        private readonly IContext context;
        private readonly WebDavHelper webDavHelper;
        private readonly RecentDocumentsHelper recentDocumentsHelper;
        private readonly FavoritesHelper favoritesHelper;
        private readonly IFileSystemHelper fileSystemHelper;

        /// <summary>
        /// Dependencies are stored as given; context and logger also go to the base class.
        /// </summary>
        public TrashService(IContext context, WebDavHelper webDavHelper, ILogger logger, RecentDocumentsHelper recentDocumentsHelper,FavoritesHelper favoritesHelper, IFileSystemHelper fileSystemHelper
    ) : base(context, logger)
        {
            this.context = context;
            this.webDavHelper = webDavHelper;
            this.recentDocumentsHelper = recentDocumentsHelper;
            this.favoritesHelper = favoritesHelper;
            this.fileSystemHelper = fileSystemHelper;
        }

        /// <summary>
        /// Trash root with a trailing slash, used as the PropertyFind target and as the text
        /// RestoredPath replaces.
        /// </summary>
        private string UserTrashPath
        {
            get { return $"/Trash/{context.UserName}/"; }
        }

        /// <summary>
        /// The same root without the trailing slash, so prepending it to an absolute path gives a
        /// single separator: "/Trash/u1" + "/Docs/a.txt" is "/Trash/u1/Docs/a.txt".
        /// </summary>
        public string UserTrashPrefix
        {
            get { return $"/Trash/{context.UserName}"; }
        }

        /// <summary>
        /// Compared as a plain string in IsNotUserHomeFolder, so it only matches a path written
        /// with the same trailing slash.
        /// </summary>
        private string UserHomePath
        {
            get { return $"/Home/{context.UserName}/"; }
        }


        /// <summary>
        /// Deletes each direct child of the user's trash folder and keeps the folder itself. The
        /// ids of all documents and folders below those children are read before any delete, and
        /// the finally block uses them to drop the objects from favorites and recent documents.
        /// </summary>
        public async Task EmptyTrashcan(IProgress progress)
        {
            string scope = string.Format(ScopePrefix, "EmptyTrashcan");
            // Filled before the first delete; the finally block reads it even when a later step
            // throws.
            var objecttoRemove = new List<ObjectDescriptor>();
            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, "Delete " + UserTrashPath);
                }

                // A single progress step covers the whole operation.
                progress?.UpdateTotal(1, "Empty trashcan...");
                // Depth.Children returns the trash folder itself along with its direct children.
                PropertyFindResult res =
                    await
                        webDavHelper.Client.PropertyFind(new DavPath(UserTrashPath), Depth.Children,
                            new List<PropertyToFind>()
                            {
                                PropertiesToFind.DisplayName
                            });

                if (!res.Success)
                {
                    ThrowPropertiesFindException(res.ErrorCode, UserTrashPath);
                }

                // Deferred query: the ToList below runs it once for id collection, and the delete
                // loop runs it again over the same res, giving the same paths. The filter drops
                // the trash folder's own entry.
                var pathsToRemove =
                    res.FoundObjects.Where(o => o.Path != new DavPath(UserTrashPath)).Select(o => o.Path);
                // Every id is gathered before the first delete; a failed PropertyFind throws here
                // and nothing is deleted.
                foreach (DavPath p in pathsToRemove.ToList())
                {
                    var descriptors = await GetAllChildrenDocumentOrFolderId(new ObjectDescriptor()
                                                                            {
                                                                                Path = p
                                                                            }
                                                                            );
                    objecttoRemove.AddRange(descriptors);
                }



                // A WebDAV DELETE on a collection removes its whole subtree, so only the direct
                // children need a Delete call.
                foreach (DavPath path in pathsToRemove)
                {
                    var deleteRes = await webDavHelper.Client.Delete(path);
                    if (!deleteRes.Success)
                    {
                        // Takes an entry built from the failed path out of the cleanup list before
                        // throwing; whether it matches one depends on how ObjectDescriptor
                        // compares.
                        objecttoRemove.Remove(new ObjectDescriptor()
                                              {
                                                  Path = path
                                              }
                                              );
                        // The first failed delete ends the loop, so later children stay in the
                        // trash.
                        ThrowDeleteException(DeleteErrorCode.Error, UserTrashPath);
                    }
                }

                progress?.Step();

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }
            }
            catch (ServiceException e)
            {
                // ServiceExceptions pass through unchanged; any other exception goes to the base
                // HandleException with the scope.
                throw;
            }
            catch (Exception e)
            {
                HandleException(scope, e);
            }
            finally
            {
                // Runs whether or not the deletes succeeded, removing favorites and recent entries
                // for every descriptor still in the list.
                favoritesHelper.Remove(objecttoRemove);
                recentDocumentsHelper.Remove(objecttoRemove);
            }
        }

        /// <summary>
        /// Walks the subtree under the given path with Depth.Infinity, so the object itself is
        /// included. For each document or folder it reads the matching id with a second Depth.CurrentOnly
        /// query. Other object types are skipped, and so are objects whose id property is missing
        /// or empty. A failed query throws a ServiceException.
        /// </summary>
        private async Task<List<ObjectDescriptor>> GetAllChildrenDocumentOrFolderId(ObjectDescriptor objectDescriptor)
        {
                    // One list serves both the subtree walk and each per-object lookup.
                    List<PropertyToFind> properiestosearch = new List<PropertyToFind>();
                    properiestosearch.Add(PropertiesToFind.DocumentId);
                    properiestosearch.Add(PropertiesToFind.FolderId);
                    List<ObjectDescriptor> objectstoremove = new List<ObjectDescriptor>();
                    // Only Path and Type of the objects found by this walk are used; the ids come
                    // from the per-object queries below.
                    PropertyFindResult result =
                        await webDavHelper.Client.PropertyFind(objectDescriptor.Path, Depth.Infinity, properiestosearch);
                    if (!result.Success)
                    {
                        ThrowPropertiesFindException(result.ErrorCode, objectDescriptor.Path.ToString());
                    }

                    // foreach evaluates result.FoundObjects once, so reassigning result inside the
                    // loop does not change what is iterated.
                    foreach (FoundObject o in result.FoundObjects)
                    {
                        // Stays empty for any type other than document and folder, which skips the
                        // object.
                        string idPropertyName = "";
                        if (o.Type == FoundObjectType.Document)
                        {
                            idPropertyName = "documentid";
                        }
                        if (o.Type == FoundObjectType.Folder)
                        {
                            idPropertyName = "folderid";
                        }

                        if (!string.IsNullOrEmpty(idPropertyName))
                        {
                            // Both id properties are requested, but only the one named by
                            // idPropertyName is read.
                            result =
                                await
                                    this.webDavHelper.Client.PropertyFind(o.Path,
                                                                            Depth.CurrentOnly,
                                                                            properiestosearch
                                    );
                            if (!result.Success)
                            {
                                ThrowPropertiesFindException(result.ErrorCode, o.Path.ToString());
                            }

                            // Takes the first found object, which for a Depth.CurrentOnly query is
                            // the object itself, and matches the property by Name.
                            string objectid =
                                result.FoundObjects.FirstOrDefault()
                                    ?.FoundProperties?.FirstOrDefault(p => p.Name == idPropertyName)
                                    ?.Value?.ToString();

                            if (!string.IsNullOrEmpty(objectid))
                            {
                                objectstoremove.Add(new ObjectDescriptor()
                                                    {
                                                        Path = o.Path,
                                                        Id = objectid
                                                    }
                                );
                            }
                        }
                    }

                return objectstoremove;
        }

        /// <summary>
        /// Moves each trashed object back to the path it had before trashing and returns the pairs
        /// that moved. On cancellation it returns the partial list. Past the null check, the
        /// finally block updates recent documents and favorites for whatever moved and calls
        /// FinalizeOperation on the callback, which is used without a null check.
        /// </summary>
        public async Task<List<MovedObjectDescriptor>> RestoreFrom(List<ObjectDescriptor> objectsToRestore,
                                                                    IProgress progress,
                                                                    IFileOperationCallback restoreHelper)
        {
            if (objectsToRestore == null)
            {
                throw new ArgumentNullException("objectsToRestore");
            }

            string scope = string.Format(ScopePrefix, "RestoreFrom");
            var movedObjects = new List<MovedObjectDescriptor>();
            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, "Restore objects " +
                                                              string.Join(",", objectsToRestore) +
                                                              " from trash");
                }

                // Refuses the batch when an object's parent is also in it, e.g. "/Trash/u1/Docs/"
                // together with "/Trash/u1/Docs/a.txt", because moving the folder already carries
                // the child. Only the immediate parent is compared.
                if (objectsToRestore.Any(o => objectsToRestore.Any(a => a.Path == o.Parent.Path)))
                {
                    throw new ServiceException("Could not restore nested objects",
                                                ServiceExceptionKind.Error);
                }

                progress?.UpdateTotal(objectsToRestore.Count, "Moving files");
                foreach (ObjectDescriptor objectToRestore in objectsToRestore)
                {
                    // Checked before each item; returning here still runs the finally block.
                    if (progress?.CancellationToken.IsCancellationRequested == true)
                    {
                        return movedObjects;
                    }

                    progress?.Step($"Moving: {objectToRestore.Path}");
                    try
                    {
                        // "/Trash/u1/Docs/a.txt" becomes "/Docs/a.txt".
                        string restoredPath = RestoredPath(objectToRestore.Path.ToString());

                        MoveResult moveResult = await webDavHelper.Client.Move(objectToRestore.Path,
                                                                                new DavPath(restoredPath));
                        if (moveResult.Success)
                        {
                            movedObjects.Add(new MovedObjectDescriptor()
                                             {
                                                 Path = objectToRestore.Path,
                                                 NewPath = restoredPath
                                             }
                            );
                            restoreHelper.HandleSuccess();
                        }
                        else
                        {
                            // Thrown inside the per-item try, so it reaches the callback like any
                            // other failure.
                            throw new ServiceException($"Could not move {objectToRestore.Path} to {restoredPath}",
                                                        ServiceExceptionKind.GeneralWebDavError
                            );
                        }
                    }
                    catch (Exception e)
                    {
                        // The callback decides after each failure: true goes on with the next
                        // object, false ends the loop. Objects already moved stay moved.
                        bool proceed = restoreHelper.HandleException(e, objectToRestore);
                        if (!proceed)
                        {
                            break;
                        }
                    }
                }


                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }
            }
            catch (ServiceException e)
            {
                throw;
            }
            catch (Exception e)
            {
                HandleException(scope, e);
            }
            finally
            {
                if (movedObjects.Any())
                {
                    UpdateRecentAndFavouritesForMovedObjects(movedObjects);
                }

                // Called after the helper updates, on success, cancellation and failure alike.
                restoreHelper.FinalizeOperation();
            }

            return movedObjects;
        }


        /// <summary>
        /// Looks up the restore destination of one trashed object with Depth.Infinity, so a
        /// destination folder comes back with its whole subtree. Progress steps when the lookup
        /// finishes and must not be null. A failed lookup is returned rather than thrown, and the
        /// caller drops it.
        /// </summary>
        private async Task<PropertyFindResult> PropertyFindTask(ObjectDescriptor o, IProgress progress)
        {
            PropertyFindResult restoreObject = await webDavHelper.Client.PropertyFind(new DavPath(RestoredPath(o.Path.ToString())),
                                                                                        Depth.Infinity,
                                                                                        new List<PropertyToFind>()
                                                                                        {
                                                                                            PropertiesToFind.DisplayName
                                                                                        }
            );
            progress.Step("Checking " + o.Path);

            return restoreObject;
        }

        /// <summary>
        /// Sorts trashed objects into those that can be restored and documents whose restore path
        /// is already taken, without moving anything. The destination lookups run concurrently, and
        /// their found objects are pooled into one list that the document and folder checks search
        /// by path. Unlike the other operations, progress is used without a null check.
        /// </summary>
        public async Task<RestoreCheckResult> CheckRestoringDocuments(
            IEnumerable<ObjectDescriptor> objectsToRestore, IProgress progress)
        {
            if (objectsToRestore == null)
            {
                throw new ArgumentNullException("objectsToRestore");
            }

            string scope = string.Format(ScopePrefix, "CheckRestoringDocuments");

            try
            {
                Stopwatch stopwatch = null;

                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope);
                }

                RestoreCheckResult checkResult = new RestoreCheckResult()
                                                 {
                                                     ExistingDocuments = new List<NamedObjectDescriptor>(),
                                                     RestorableObjects = new List<ObjectDescriptor>()
                                                 };
                List<ObjectDescriptor> objectsToCheck = objectsToRestore.ToList();
                // The total is the object count, but each lookup, each document check and the
                // folder check all step it, so the steps can exceed the total.
                progress.UpdateTotal(objectsToCheck.Count, "Check restoring...", true);

                // ToList runs the Select, which starts every lookup before WhenAll awaits them
                // together.
                List<Task<PropertyFindResult>> propertiesCheck =
                    objectsToCheck.Select(o => PropertyFindTask(o, progress)).ToList();

                await Task.WhenAll(propertiesCheck);
                // Results of failed lookups are dropped, so their objects count as having a free
                // destination.
                List<FoundObject> foundObjects = propertiesCheck.Where(p => p.Result.Success)
                                                                    .SelectMany(p => p.Result.FoundObjects)
                                                                    .ToList();
                // Nothing was found at any restore path, so every object is restorable and the
                // per-object checks are skipped.
                if (!foundObjects.Any())
                {
                    checkResult.RestorableObjects.AddRange(objectsToCheck);
                    return checkResult;
                }

                // Filled by CheckDocumentsAndFolders with the trash paths of folders whose
                // destination already exists.
                var existingFolderTrashPaths = new List<string>();

                CheckDocumentsAndFolders(objectsToCheck, foundObjects, existingFolderTrashPaths, checkResult, progress);

                if (existingFolderTrashPaths.Any())
                {
                    // A folder with an occupied destination is not listed as restorable as a
                    // whole; the documents inside it are checked one by one.
                    await CheckFoldersContent(existingFolderTrashPaths, foundObjects, checkResult, progress);
                }
                
                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }

                return checkResult;
            }
            catch (ServiceException e)
            {
                throw;
            }
            catch (Exception e)
            {
                HandleException(scope, e);
                // Reached only if HandleException returns instead of throwing.
                return null;
            }
        }

        /// <summary>
        /// Folders whose restore path is free are restorable as they stand.
        /// </summary>
        private void CheckDocumentsAndFolders(List<ObjectDescriptor> objectsToCheck, List<FoundObject> foundObjects,
                                                List<string> existingFolderTrashPaths, RestoreCheckResult checkResult,
                                                IProgress progress)
        {
            foreach (ObjectDescriptor o in objectsToCheck)
            {
                string restoredPath = RestoredPath(o.Path.ToString());

                // Documents go straight to CheckDocument; every other object type takes the folder
                // branches below.
                if (o.Type == ObjectType.Document)
                {
                    progress.Step($"Check Document {o.Path}");
                    CheckDocument(o.Path.ToString(), foundObjects, restoredPath, checkResult);
                }
                else if (foundObjects.Any(p => p.Path.ToString() == restoredPath))
                {
                    // The folder's destination exists, so its trash path is kept for
                    // CheckFoldersContent instead of deciding now.
                    existingFolderTrashPaths.Add(o.Path.ToString());
                }
                else
                {
                    checkResult.RestorableObjects.Add(o);
                }
            }
        }


        /// <summary>
        /// For each folder whose destination exists, lists the folder's subtree in the trash and
        /// checks every document in it against the pooled destination lookups. Those lookups used
        /// Depth.Infinity, so foundObjects already holds the destination's descendants, e.g.
        /// "/Docs/a.txt" under "/Docs/". Subfolders are not recorded themselves; only their
        /// documents reach the result.
        /// </summary>
        private async Task CheckFoldersContent(List<string> existingFolderTrashPaths, List<FoundObject> foundObjects,
                                                RestoreCheckResult checkResult, IProgress progress)
        {
            progress.Step("Checking folders...");
            // One Depth.Infinity lookup per folder, all started before awaiting.
            List<Task<PropertyFindResult>> trashFolderContents =
                existingFolderTrashPaths.Select(path => webDavHelper.Client.PropertyFind(new DavPath(path),
                                                                                            Depth.Infinity,
                                                                                            new List<PropertyToFind>()
                                                                                            {
                                                                                                PropertiesToFind.
                                                                                                    DisplayName
                                                                                            }
                                                                                        ))
                                            .ToList();

            await Task.WhenAll(trashFolderContents);
            List<PropertyFindResult> trashContentResults = trashFolderContents.Select(t => t.Result).ToList();
            existingFolderTrashPaths.ForEach(path =>
                                             {
                                                 // A result is matched to a path by looking for the
                                                 // folder's own entry among its found objects. If no
                                                 // successful result holds that entry, FirstOrDefault
                                                 // gives null and that folder's documents are not
                                                 // reported.
                                                 PropertyFindResult result =
                                                     trashContentResults.FirstOrDefault(r => r.Success
                                                                                            &&
                                                                                            r.FoundObjects.Any(o =>
                                                                                                                o.Path
                                                                                                                    .
                                                                                                                    ToString
                                                                                                                () ==
                                                                                                                path));
                                                 if (result != null)
                                                 {
                                                     List<FoundObject> toRestore =
                                                         result.FoundObjects.Where(o => o.Type ==
                                                                                        FoundObjectType.Document)
                                                               .ToList();
                                                     foreach (FoundObject o in toRestore)
                                                     {
                                                         // "/Trash/u1/Docs/a.txt" maps to "/Docs/a.txt", the
                                                         // path looked up in foundObjects.
                                                         string restorePath = RestoredPath(o.Path.ToString());
                                                         CheckDocument(o.Path.ToString(),
                                                                       foundObjects,
                                                                       restorePath,
                                                                       checkResult);
                                                     }
                                                 }
                                             }
            );
        }

        /// <summary>
        /// Places one document in ExistingDocuments when something was found at restoredPath,
        /// naming what occupies it, and otherwise in RestorableObjects. Only Path is set on the
        /// descriptor, plus Name in the conflict case.
        /// </summary>
        private void CheckDocument(string documentPath,
                                    List<FoundObject> foundObjects,
                                    string restoredPath,
                                    RestoreCheckResult checkResult)
        {
            var checkedObject = new NamedObjectDescriptor()
                                {
                                    Path = new DavPath(documentPath)
                                };
            FoundObject docObject = foundObjects.FirstOrDefault(f => f.Path.ToString() == restoredPath);
            if (docObject != null)
            {
                // Matched by property Id in the DAV namespace, while the id lookups match by Name;
                // Name stays null if the property is absent.
                checkedObject.Name = docObject.FoundProperties
                                                ?.FirstOrDefault(p => p.Id == "DAV:displayname")
                                                ?.Value?.ToString();
                checkResult.ExistingDocuments.Add(checkedObject);
            }
            else
            {
                checkResult.RestorableObjects.Add(checkedObject);
            }
        }

        /// <summary>
        /// Maps a trash path back to its original location by replacing the trash root with "/":
        /// "/Trash/u1/Docs/a.txt" becomes "/Docs/a.txt". string.Replace is case-sensitive and
        /// replaces every occurrence, and a path outside the trash comes back unchanged.
        /// </summary>
        public string RestoredPath(string trashPath)
        {
            return trashPath.Replace(UserTrashPath, "/");
        }

        /// <summary>
        /// Moves one object to the same path below the user's trash root and returns the move
        /// result unchecked. The file-system helper removal and the progress step both happen after
        /// the move returns, before the caller looks at the result.
        /// </summary>
        private async Task<Result<CommonErrorCode>> MoveTask(ObjectDescriptor item,
                                                            IProgress progress)
        {
            var moveResultTask = await webDavHelper.Client.Move(item.Path, new DavPath(UserTrashPrefix+item.Path));
            fileSystemHelper.RemoveObject(item, false);
            progress?.Step($"Moving file {item.Path}");
            return moveResultTask;
        }

        /// <summary>
        /// Moves objects into the trash one at a time and returns the pairs that moved. The whole
        /// batch is refused before anything moves if any top-level object fails CanBeRemoved. The
        /// callback is optional; without it, failures are swallowed and the loop continues.
        /// </summary>
        public async Task<List<MovedObjectDescriptor>> MoveTo(List<ObjectDescriptor> objectsToRemove,
                                                                IProgress progress,
                                                                IFileOperationCallback moveToTrashHelper)
        {
            if (objectsToRemove == null)
            {
                throw new ArgumentNullException("objectsToRemove");
            }

            var scope = string.Format(ScopePrefix, "MoveTo");
            var movedObjects = new List<MovedObjectDescriptor>();
            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, "Move objects " +
                                                              string.Join(",", objectsToRemove) +
                                                              " to trash");
                }

                // Keeps only objects whose immediate parent is not also selected: with "/Docs/"
                // and "/Docs/a.txt" only "/Docs/" remains, and the child moves with it.
                List<ObjectDescriptor> distinctObjectsToRemove =
                    objectsToRemove.Where(
                                            o => objectsToRemove.All(a => a.Path != o.Parent.Path))
                                     .ToList();
                // Checked on the filtered list, so nested objects dropped above are not tested.
                if (distinctObjectsToRemove.Any(o => !CanBeRemoved(o)))
                {
                    throw new ServiceException("Some objects cannot be moved to Trash",
                                                ServiceExceptionKind.Error);
                }

                progress?.UpdateTotal(distinctObjectsToRemove.Count, "Moving files to trash");
                foreach (ObjectDescriptor objectToMove in distinctObjectsToRemove)
                {



                    try
                    {
                        // Checked inside the try; the early return still runs the finally block.
                        if (progress?.CancellationToken.IsCancellationRequested == true)
                        {
                            return movedObjects;
                        }
                        var res = await MoveTask(objectToMove, progress);
                        if (res.Success)
                        {
                            // NewPath is built the same way as the destination MoveTask used.
                            movedObjects.Add(new MovedObjectDescriptor()
                                             {
                                                 Path = objectToMove.Path,
                                                 NewPath = UserTrashPrefix + objectToMove.Path?.ToString()
                                             }
                            );
                            moveToTrashHelper?.HandleSuccess();
                        }
                        else
                        {
                            throw new ServiceException(
                                $"An error occurred while moving {objectToMove.Path}",
                                ServiceExceptionKind.GeneralWebDavError);
                        }
                    }
                    catch (Exception e)
                    {
                        // Without a callback, proceed is null, which is not false, so the loop
                        // goes on to the next object.
                        bool? proceed = moveToTrashHelper?.HandleException(e, objectToMove);
                        if (proceed == false)
                        {
                            break;
                        }
                    }
                }

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }
            }
            catch (ServiceException e)
            {
                throw;
            }
            catch (Exception e)
            {
                HandleException(scope, e);
            }
            finally
            {
                // Runs for partial results too; the helper ignores an empty list.
                UpdateRecentAndFavouritesForMovedObjects(movedObjects);
                moveToTrashHelper?.FinalizeOperation();
                // An extra step after the per-object steps, reported on cancellation and failure
                // as well.
                progress?.Step("Files were moved to trash");
            }

            return movedObjects;
        }

        /// <summary>
        /// Deletes objects permanently, one by one, and reports which succeeded and which failed,
        /// with the server's message. Unlike MoveTo, nested selections are not filtered, and a
        /// failed delete is recorded rather than thrown. Each id is read before its delete so the
        /// finally block can clear recent documents and favorites.
        /// </summary>
        public async Task<DeleteResult> Delete(IEnumerable<ObjectDescriptor> objectsToRemove, IProgress progress)
        {
            if (objectsToRemove == null)
            {
                throw new ArgumentNullException("objectsToRemove");
            }

            string scope = string.Format(ScopePrefix, "Delete");
            var result = new DeleteResult()
                         {
                             DeletedObjects = new List<ObjectDescriptor>(),
                             NotDeletedObjects = new List<NotDeletedObject>()
                         };
            try
            {
                List<ObjectDescriptor> objectsToDelete = objectsToRemove.ToList();
                progress?.UpdateTotal(objectsToDelete.Count, "Deleting files/folders...", true);

                Stopwatch stopwatch = null;

                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, "Delete " + string.Join(",", objectsToDelete));
                }

                // All objects are checked before any is deleted, so one protected object refuses
                // the whole batch.
                if (objectsToDelete.Any(o => !CanBeRemoved(o)))
                {
                    throw new ServiceException("Some objects cannot be deleted",
                                                ServiceExceptionKind.Error);
                }

                foreach (ObjectDescriptor objectToRemove in objectsToDelete)
                {
                    if (progress?.CancellationToken.IsCancellationRequested == true)
                    {
                        return result;
                    }

                    progress?.Step($"Delete: {objectToRemove.Path}");

                    // Read while the object still exists. A missing id throws a ServiceException
                    // that leaves the loop, so later objects are neither deleted nor listed as not
                    // deleted.
                    string ObjectId = await GetDocumentOrFolderId(objectToRemove);

               
                    WebDavClient.Models.DeleteResult deleteResult = await webDavHelper.Client.Delete(objectToRemove.Path);
                    if (deleteResult.Success)
                    {
                        // The id is attached only on success, so DeletedObjects carries the ids
                        // for the helper cleanup.
                        objectToRemove.Id = ObjectId;
                        result.DeletedObjects.Add(objectToRemove);
                    }
                    else
                    {
                        result.NotDeletedObjects.Add(new NotDeletedObject()
                                                     {
                                                         Object = objectToRemove,
                                                         Reason = deleteResult.Message
                                                     }
                        );
                    }
                }

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }
            }
            catch (ServiceException e)
            {
                throw;
            }
            catch (Exception e)
            {
                HandleException(scope, e);
            }
            finally
            {
                // Also runs after an exception, covering every object deleted before it.
                recentDocumentsHelper.Remove(result.DeletedObjects);
                favoritesHelper.Remove(result.DeletedObjects);
            }

            return result;
        }

        /// <summary>
        /// Reads the documentid or folderid property of one object with a Depth.CurrentOnly lookup
        /// and picks the property by ObjectType. A failed lookup or a missing or empty value throws
        /// a ServiceException, so callers get a non-empty id or an exception.
        /// </summary>
        private async Task<string> GetDocumentOrFolderId(ObjectDescriptor objectToFind)
        {
                    List<PropertyToFind> properiestosearch = new List<PropertyToFind>();
                    string idPropertyName = "";
                    // Only documents and folders add a property to the request; other object types
                    // request none.
                    if (objectToFind.Type == ObjectType.Document)
                    {
                        properiestosearch.Add(PropertiesToFind.DocumentId);
                        idPropertyName = "documentid";
                    }

                    if (objectToFind.Type == ObjectType.Folder)
                    {
                        properiestosearch.Add(PropertiesToFind.FolderId);
                        idPropertyName = "folderid";
                    }
                    
                    var res =
                        await
                            this.webDavHelper.Client.PropertyFind(objectToFind.Path,
                                                                    Depth.CurrentOnly,
                                                                    properiestosearch
                            );
                    if (!res.Success)
                    {
                        ThrowPropertiesFindException(res.ErrorCode, objectToFind.Path.ToString());
                    }

                    string docid =
                        res.FoundObjects.FirstOrDefault()
                            ?.FoundProperties?.FirstOrDefault(p => p.Name == idPropertyName)
                            ?.Value?.ToString();
                    if (string.IsNullOrEmpty(docid))
                    {
                        throw new ServiceException(
                            "Objects does not nave property " + idPropertyName,
                            ServiceExceptionKind.Error);
                    }

                    return docid;
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so a document is always removable, while any other
        /// object must pass both the root/config check and the home-folder check. E.g. a Folder at
        /// "/Home/u1/" fails on its path, and the Images folder fails IsNotMandatoryConfigFolder.
        /// </summary>
        public bool CanBeRemoved(ObjectDescriptor objectToRemove)
        {
            return IsDocument(objectToRemove) || IsNotRootAndConfigFolder(objectToRemove) && IsNotUserHomeFolder(objectToRemove);
        }

        private bool IsDocument(ObjectDescriptor objectToCheck)
        {
            return objectToCheck.Type == ObjectType.Document;
        }

        private bool IsNotRootAndConfigFolder(ObjectDescriptor objectToCheck)
        {
            // A null Parent counts as root even when Type says otherwise.
            return objectToCheck.Type != ObjectType.RootFolder &&
                    objectToCheck.Parent != null &&
                    objectToCheck.Type != ObjectType.BrasaRioConfigFolder &&
                    IsNotMandatoryConfigFolder(objectToCheck);
        }

        private bool IsNotMandatoryConfigFolder(ObjectDescriptor objectToCheck)
        {
            // Only the exact paths of the three mandatory folders are protected; objects inside
            // them pass this check.
            return objectToCheck.Path != ObjectDescriptors.Images.Path &&
                    objectToCheck.Path != ObjectDescriptors.MetaTags.Path &&
                    objectToCheck.Path != ObjectDescriptors.Templates.Path;
        }

        private bool IsNotUserHomeFolder(ObjectDescriptor objectToRemove)
        {
            // Either test alone protects an object: the HomeFolder type, or a path string equal to
            // the current user's home path.
            return objectToRemove.Type != ObjectType.HomeFolder &&
                    objectToRemove.Path.ToString() != UserHomePath;
        }

        /// <summary>
        /// Skips null or empty input; recent documents are moved before favorites.
        /// </summary>
        private void UpdateRecentAndFavouritesForMovedObjects(List<MovedObjectDescriptor> movedObjects)
        {
            if (movedObjects != null && movedObjects.Any())
            {
                recentDocumentsHelper.Move(movedObjects, true);
                favoritesHelper.Move(movedObjects);
            }
        }
    }
}

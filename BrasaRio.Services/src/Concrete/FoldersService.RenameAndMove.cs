/*
 * Turns WebDAV search results into list-view rows, and renames or moves items on the server
 * through webDavHelper's client. GetListViewItem reads a found object's properties into a
 * ListViewItem, with one tag value per requested column plus an id entry. Rename and Move call the
 * server first, then pass the old and new paths of what succeeded to recentDocumentsHelper and
 * favoritesHelper so those lists follow the objects. Move splits items into plain moves and merges
 * into objects that already exist at the destination, and runs each group's calls concurrently
 * through private task helpers that also advance the shared progress reporter.
 */
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Concrete.Internal;
using BrasaRio.Services.Concrete.Internal.Tags;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Administration.Tags;
using BrasaRio.Services.Models.Permissions;
using BrasaRio.Services.Models.Tags;
using BrasaRio.WebDavClient.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace BrasaRio.Services.Concrete
{
    public partial class FoldersService : BaseService, IFoldersService
    {
        private ListViewItem GetListViewItem(FoundObject foundObject, List<ITagDescriptor> columns, List<Tag> tags)
        {
            // A missing permissions property passes null to the converter, which decides the
            // resulting level.
            Permission folderPermissions = tagValueConverter.GetPermissions(foundObject.FoundProperties.FirstOrDefault(p => p.Name == TagNames.WebDav.Permissions)?.Value);
            // Only Admin and ReadWriteDelete allow deletion; every other level leaves this false.
            bool isDeletable = false;
            if (folderPermissions == Permission.Admin)
            {
                isDeletable = true;
            }
            else if (folderPermissions == Permission.ReadWriteDelete)
            {
                isDeletable = true;
            }

            // Each flag and string comes from a lookup of a property by name, so a missing
            // property gives false or null.
            ListViewItem listViewItem = new ListViewItem
            {

                Tags = new List<TagValue>(),
                Path = foundObject.Path,
                IsCheckedOut = foundObject.FoundProperties.Any(p => p.Name == TagNames.BrasaRio.CheckedOut),
                Name = foundObject.FoundProperties.FirstOrDefault(p => p.Name == TagNames.BrasaRio.Name)?.Value?.ToString(),
                IsAdminFolder = foundObject.FoundProperties.Any(p => p.Name == TagNames.WebDav.IsAdminFolder),
                CheckedOutToMe = foundObject.FoundProperties.FirstOrDefault(p => p.Name == TagNames.BrasaRio.CheckedOutByUser)?.Value?.ToString() == context.UserName,
                CheckedOutBy = foundObject.FoundProperties.FirstOrDefault(p => p.Name == TagNames.BrasaRio.CheckedOutByUser)?.Value?.ToString(),
                BackgroundColor = foundObject.FoundProperties.FirstOrDefault(p => p.Name == TagNames.BrasaRio.BackgroundColor)?.Value?.ToString(),
                ForegroundColor = foundObject.FoundProperties.FirstOrDefault(p => p.Name == TagNames.BrasaRio.ForegroundColor)?.Value?.ToString(),
                VersionNumber = foundObject.FoundProperties.FirstOrDefault(p => p.Name == TagNames.WebDav.VersionNumber)?.Value?.ToString(),
                HasAdminPrivilege = folderPermissions == Permission.Admin,
                IsReadOnly = folderPermissions == Permission.ReadOnly,
                IsDeletable = isDeletable,
            };
            // Tags gets exactly one entry per column, in column order, so values line up with the
            // columns; three columns give three entries before the id entry is appended, four in
            // all.
            foreach (var criteriaColumn in columns)
            {
                var tag = tags.FirstOrDefault(t => t.Descriptor.Id == criteriaColumn.Id);
                var foundProperty = foundObject.FoundProperties.FirstOrDefault(p => p.Id == criteriaColumn.Id);
                if (foundProperty != null)
                {
                    listViewItem.Tags.Add(tagValueConverter.GetTagValue(tag, foundProperty));
                }
                else
                {
                    // A null placeholder keeps the column's position when the object lacks that
                    // property.
                    listViewItem.Tags.Add(new TagValue { Id = criteriaColumn.Id, Value = null });
                }
            }
            // Folders carry their id under BrasaRioFolderId and other objects under BrasaRioId,
            // and the appended tag uses that same name as its Id.
            var id = foundObject.Type == FoundObjectType.Folder ? foundObject.FoundProperties.FirstOrDefault(p => p.Name == TagNames.BrasaRio.BrasaRioFolderId)?.Value : foundObject.FoundProperties.FirstOrDefault(p => p.Name == TagNames.BrasaRio.BrasaRioId)?.Value;
            listViewItem.Tags.Add(new TagValue
            {
                Id = foundObject.Type == FoundObjectType.Folder ? TagNames.BrasaRio.BrasaRioFolderId : TagNames.BrasaRio.BrasaRioId,
                Value = id?.ToString()
            });
            return listViewItem;
        }

        /// <inheritdoc/>
        public async Task Rename(ObjectDescriptor objectToRename, string newName, IProgress progress)
        {
            if (objectToRename == null)
            {
                throw new ArgumentNullException(nameof(objectToRename));
            }
            // The scope string labels this call in tracing and in HandleException.
            string scope = string.Format(ScopePrefix, "Rename");
            try
            {
                Stopwatch stopwatch = null;
                // The trimmed name is used for both the server call and the new path, so the two
                // match.
                var validNewName = newName.Trim();
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, $"Rename {objectToRename.Path} to {validNewName}");
                }
                var result = await webDavHelper.Client.Rename(objectToRename.Path, new DavPath(validNewName));
                // A failed rename throws before the helpers are touched, so recent documents and
                // favorites change only after the server accepts it.
                if (!result.Success)
                {
                    throw new ServiceException($"Could not rename {objectToRename.Path}!", ServiceExceptionKind.GeneralWebDavError);
                }
                // A parent path "/a/" and name "b" give "/a/b" followed by whatever GetSeparator
                // returns for this object.
                var newPath = $"{objectToRename.Parent.Path}{validNewName}{GetSeparator(objectToRename)}";
                List<MovedObjectDescriptor> movedObjects = new List<MovedObjectDescriptor>() { new MovedObjectDescriptor() { Path = objectToRename.Path, NewPath = newPath } };
                recentDocumentsHelper.Move(movedObjects, true);
                favoritesHelper.Move(movedObjects);
                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }
            }

            catch (ServiceException)
            {
                // ServiceException passes through unchanged; any other exception goes to
                // HandleException with the scope.
                throw;
            }

            catch (Exception e)
            {
                HandleException(scope, e);
            }

        }

        /// <summary>
        /// Targets destination path, item name and separator, then calls RemoveObject with false
        /// and steps progress once; the server result is returned for the caller to check.
        /// </summary>
        private async Task<Result<CommonErrorCode>> MoveTask(NamedObjectDescriptor item, IProgress progress, ObjectDescriptor moveDestination)
        {
            var result = await webDavHelper.Client.Move(item.Path,
                                                                    new DavPath($"{moveDestination.Path}{item.Name}{GetSeparator(item)}"));
            fileSystemHelper.RemoveObject(item, false);
            progress.Step($"Moving item {item.Name}");
            return result;
        }

        /// <summary>
        /// Same target path as MoveTask, but the server copies the item; progress advances once.
        /// </summary>
        private async Task<Result<CommonErrorCode>> DeepCopyTask(NamedObjectDescriptor item, IProgress progress,
                                                                                   ObjectDescriptor moveDestination)
        {
            var result = await webDavHelper.Client.Copy(item.Path,
                                                                     new DavPath(
                                                                         $"{moveDestination.Path}{item.Name}{GetSeparator(item)}"), true);
            progress.Step($"Copy item {item.Name}");
            return result;
        }

        /// <summary>
        /// Combines the item into the object already at the target path; progress advances once.
        /// </summary>
        private async Task<Result<CommonErrorCode>> MergeTask(NamedObjectDescriptor item, IProgress progress,
                                                       ObjectDescriptor moveDestination)
        {
            var result = await webDavHelper.Client.Combine(item.Path,
                                                                    new DavPath($"{moveDestination.Path}{item.Name}{GetSeparator(item)}"));
            progress.Step($"Moving item {item.Name}");
            return result;
        }

        //we need the descriptor as a folder can be moved or replicated, and we need to know which
        /// <inheritdoc/>
        public async Task<List<MovedObjectDescriptor>> Move(List<NamedObjectDescriptor> items, List<string> existingItems, ObjectDescriptor moveDestination, IProgress progress)
        {
            // Both checks run before progress or tracing are touched.
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }
            if (moveDestination == null)
            {
                throw new ArgumentNullException(nameof(moveDestination));
            }
            string scope = string.Format(ScopePrefix, "Move");
            // Declared outside the try so the finally block can hand on whatever was collected,
            // even after a failure.
            List<MovedObjectDescriptor> movedObjects = new List<MovedObjectDescriptor>();
            try
            {
                Stopwatch stopwatch = null;

                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, $"Move items {string.Join(",", items)} to {moveDestination.Path}");
                }
                // The total is items.Count; each item gets exactly one step, from either MoveTask
                // or MergeTask.
                progress.UpdateTotal(items.Count, "Moving items");
                // ToDictionary starts every move task at once; items whose path string is in
                // existingItems are left for the merge pass, and two equal items as keys make
                // ToDictionary throw.
                var movements =
                    items.Where(item => !existingItems.Contains(item.Path.ToString()))
                         .ToDictionary(item => item,
                                       item => MoveTask(item, progress,
                                                               moveDestination));
                await Task.WhenAll(
                                   movements
                                       .Values);
                // Results are read after WhenAll, so every task is done; successes are recorded
                // before the failure check so the finally block still reports them.
                movedObjects.AddRange(movements.Where(m => m.Value.Result.Success).Select(m => new MovedObjectDescriptor() { Path = m.Key.Path, NewPath = $"{moveDestination.Path}{m.Key.Name}{GetSeparator(m.Key)}" }));
                // Any single failed move throws here, so the merge pass does not run.
                if (movements.Any(m => !m.Value.Result.Success))
                {
                    throw new ServiceException($"Could not move some objects to {moveDestination.Path}!", ServiceExceptionKind.GeneralWebDavError);
                }
                var mergeMovements =
                     items.Where(item => existingItems.Contains(item.Path.ToString()))
                         .ToDictionary(item => item,
                                       item => MergeTask(item, progress,
                                                               moveDestination));
                await Task.WhenAll(mergeMovements.Values);
                // Each successful merge is recorded and its source trashed one at a time; failed
                // merges are neither recorded nor raised.
                foreach (NamedObjectDescriptor entry in mergeMovements.Where(m => m.Value.Result.Success).Select(m => m.Key))
                {
                    movedObjects.Add(new MovedObjectDescriptor() { Path = entry.Path, NewPath = $"{moveDestination.Path}{entry.Name}{GetSeparator(entry)}" });
                    await webDavHelper.Client.Trash(entry.Path);
                }
                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }
            }

            catch (ServiceException)
            {
                throw;
            }

            catch (Exception e)
            {
                // HandleException receives the error and null is returned, after the finally block
                // has run.
                HandleException(scope, e);
                return null;
            }
            finally
            {
                // Completion and the helper updates run on success, on ServiceException and on any
                // other failure alike.
                progress.Complete();
                recentDocumentsHelper.Move(movedObjects, true);
                favoritesHelper.Move(movedObjects);
            }

            return movedObjects;
        }
    }
}

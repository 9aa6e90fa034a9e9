namespace BrasaRio.Services.Concrete
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading.Tasks;
    using BrasaRio.Services.Abstracts;
    using BrasaRio.Services.Abstracts.Tags;
    using BrasaRio.Services.Concrete.Internal;
    using BrasaRio.Services.Concrete.Internal.Tags;
    using BrasaRio.Services.Constants;
    using BrasaRio.Services.Exceptions;
    using BrasaRio.Services.Models;
    using BrasaRio.Services.Models.Tags;
    using BrasaRio.Services.Models.Version;
    using BrasaRio.WebDavClient.Models;
    using BrasaRio.WebDavClient.Models.ErrorCodes;

    public partial class FoldersService : BaseService, IFoldersService
    {
        public async Task<List<MovedObjectDescriptor>> DeepCopy(List<NamedObjectDescriptor> items, List<string> existingItems, ObjectDescriptor moveDestination, IProgress progress)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            if (moveDestination == null)
            {
                throw new ArgumentNullException(nameof(moveDestination));
            }

            var scope = string.Format(ScopePrefix, nameof(DeepCopy));
            var movedObjects = new List<MovedObjectDescriptor>();

            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, $"Move items {string.Join(",", items)} to {moveDestination.Path}");
                }

                progress.UpdateTotal(items.Count, "Copy items", false);

                // Items already in existingItems are left out here and merged in a second pass
                // after the plain copies. Path.ToString() must match the strings in existingItems
                // exactly, or an item goes down the wrong pass. A null existingItems throws
                // ArgumentNullException here, which reaches HandleException, not the caller.
                var movements = items.Where(item => !existingItems.Contains(item.Path.ToString())).ToDictionary(item => item, item => this.DeepCopyTask(item, progress, moveDestination));
                await Task.WhenAll(movements.Values);
                // The new path is the destination path plus the item name, with a trailing "/" for
                // folders only. With destination "/a/" and folder "b" it gives "/a/b/", and with
                // document "c.txt" it gives "/a/c.txt". The destination path is expected to end
                // with "/".
                movedObjects.AddRange(movements.Where(m => m.Value.Result.Success).Select(m =>
                    new MovedObjectDescriptor
                    {
                        Path = m.Key.Path,
                        NewPath = moveDestination.Path + m.Key.Name + this.GetSeparator(m.Key)
                    }));

                // The check runs only after all copies have finished, so items that did copy are
                // already in movedObjects. The finally block still passes them to the
                // recent-documents and favorites helpers even though the call throws.
                if (movements.Any(m => !m.Value.Result.Success))
                {
                    throw new ServiceException($"Could not copy some objects to {moveDestination.Path}!", ServiceExceptionKind.GeneralWebDavError);
                }

                // The merge pass starts only after every plain copy has succeeded. A failure above
                // skips all merges.
                var mergeMovements = items
                    .Where(item => existingItems.Contains(item.Path.ToString()))
                    .ToDictionary(item => item, item => this.MergeTask(item, progress, moveDestination));

                await Task.WhenAll(mergeMovements.Values);

                // Failed merges are dropped without any exception. Only successful merges are
                // reported as moved.
                foreach (var d in mergeMovements.Where(m => m.Value.Result.Success).Select(m => m.Key))
                {
                    movedObjects.Add(new MovedObjectDescriptor { Path = d.Path, NewPath = moveDestination.Path + d.Name + this.GetSeparator(d) });
                }

                if (IsTracingEnabled)
                {
                    this.TraceServiceCallEnd(stopwatch, scope);
                }
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception exc)
            {
                this.HandleException(scope, exc);
                // HandleException may return here, so callers must handle a null result.
                return null;
            }
            finally
            {
                // This runs on success and on every failure path. Progress always completes, and
                // recent and favorite entries follow whatever was moved before the failure.
                progress.Complete();
                this.recentDocumentsHelper.Move(movedObjects, true);
                this.favoritesHelper.Move(movedObjects);
            }

            return movedObjects;
        }

        public async Task CopyLatestVersion(List<NamedObjectDescriptor> items, ObjectDescriptor moveDestination)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            if (moveDestination == null)
            {
                throw new ArgumentNullException(nameof(moveDestination));
            }

            var scope = string.Format(ScopePrefix, "Copy");

            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, $"Copy items {string.Join(",", items)} to {moveDestination.Path}");
                }

                // Each item is copied straight to destination plus name, and the last argument
                // passes false to Copy. There is no merge or existing-item check as in DeepCopy.
                var movements = items.Select(item => this.webDavHelper.Client.Copy(item.Path, new DavPath(moveDestination.Path + item.Name + this.GetSeparator(item)), false)).ToList();
                await Task.WhenAll(movements);

                if (movements.Any(m => !m.Result.Success))
                {
                    throw new ServiceException($"Could not copy some objects to {moveDestination.Path}!", ServiceExceptionKind.GeneralWebDavError);
                }

                if (IsTracingEnabled)
                {
                    this.TraceServiceCallEnd(stopwatch, scope);
                }
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception exc)
            {
                this.HandleException(scope, exc);
            }
        }

        public async Task Duplicate(List<NamedObjectDescriptor> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            var scope = string.Format(ScopePrefix, nameof(Duplicate));

            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, "Duplicate items " + string.Join(",", items));
                }

                // Names are worked out before any copy starts. New copies made in this call are
                // not read back from the server, so uniqueness within a folder rests on the names
                // tracked in FindDuplicatedNamesForItems.
                var newPaths = await this.CreateDuplicatedPaths(items);

                // Each key is an original path and each value is its free duplicate path.
                var movements = newPaths.Select(item => this.webDavHelper.Client.Copy(new DavPath(item.Key), new DavPath(item.Value), true)).ToList();
                await Task.WhenAll(movements);

                if (movements.Any(m => !m.Result.Success))
                {
                    throw new ServiceException("Could not duplicate some objects!", ServiceExceptionKind.GeneralWebDavError);
                }

                if (IsTracingEnabled)
                {
                    this.TraceServiceCallEnd(stopwatch, scope);
                }
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception exc)
            {
                this.HandleException(scope, exc);
            }
        }

        private async Task<Dictionary<string, string>> CreateDuplicatedPaths(List<NamedObjectDescriptor> items)
        {
            var newPaths = new Dictionary<string, string>();

            // Items are grouped by parent so each folder is listed once with depth one. group[0]
            // always exists, because GroupBy never yields an empty group.
            var groups = items.GroupBy(i => i.Parent.Path).Select(j => j.ToList());
            foreach (var group in groups)
            {
                var folderPath = group[0].Parent.Path;

                var folderItems = await this.FindChildDisplayNames(folderPath);

                // The display names of the folder's children are the names already taken.
                var existingNames = folderItems.FoundObjects.Select(i => i.FoundProperties.FirstOrDefault(p => p.Id == PropertiesToFind.DisplayName.Namespace + PropertiesToFind.DisplayName.Name)?.Value?.ToString()).ToList();

                this.FindDuplicatedNamesForItems(group, folderPath, existingNames, newPaths);
            }

            return newPaths;
        }

        private void FindDuplicatedNamesForItems(List<NamedObjectDescriptor> items, DavPath folderPath, List<string> existingNames, Dictionary<string, string> newPaths)
        {
            // Items without a name are skipped and get no duplicate.
            foreach (var item in items.Where(i => !string.IsNullOrEmpty(i.Name)))
            {
                // The first try has no number. After that the numbering starts at 2, so a document
                // named "a.txt" tries "a copy.txt", then "a copy 2.txt", then "a copy 3.txt", and
                // so on.
                var newName = this.DuplicatedNameForObject(item, 0);
                var copyNumber = 2;

                while (existingNames.Contains(newName))
                {
                    newName = this.DuplicatedNameForObject(item, copyNumber++);
                }

                // Dictionary.Add throws on a repeated item path, so the same item listed twice
                // fails the whole duplicate.
                newPaths.Add(item.Path.ToString(), folderPath + newName + this.GetSeparator(item));
            }
        }

        private string DuplicatedNameForObject(NamedObjectDescriptor folderItem, int numberOfCopy)
        {
            // A value of 0 or less means no number suffix, which is used for the first candidate.
            var copyString = numberOfCopy > 0 ? $" {numberOfCopy}" : string.Empty;
            
            if (folderItem.Type == ObjectType.Document)
            {
                // For documents the copy marker goes before the extension, so "report.pdf" becomes
                // "report copy.pdf".
                return this.fileSystemHelper.DocumentBaseName(folderItem.Name) + " copy" + copyString + this.fileSystemHelper.FileExtension(folderItem.Name);
            }
            else
            {
                return folderItem.Name + " copy" + copyString;
            }
        }

        /// <summary>
        /// Only documents lack the trailing "/". Every other object type is treated as a
        /// collection.
        /// </summary>
        private string GetSeparator(ObjectDescriptor item)
        {
            if (item.Type == ObjectType.Document)
            {
                return string.Empty;
            }

            return "/";
        }

        public async Task Create(ObjectDescriptor folder)
        {
            var scope = string.Format(ScopePrefix, nameof(Create));

            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, $"Create folder {folder.Path}");
                }

                // The folder name is taken from the requested path and trimmed of surrounding
                // spaces. The folder is then made under the parent's path, which must end with
                // "/".
                var name = this.fileSystemHelper.FolderName(folder.Path.ToString());

                var validFolderPath = $"{folder.Parent.Path}{name.Trim()}/";

                var result = await this.webDavHelper.Client.MakeCollection(new DavPath(validFolderPath));

                if (!result.Success)
                {
                    switch (result.ErrorCode)
                    {
                        case MakeCollectionErrorCode.MethodNotAllowed:
                            throw new ServiceException("Creating folder is not allowed " + validFolderPath + "!", ServiceExceptionKind.MethodNotAllowed);
                        case MakeCollectionErrorCode.Error:
                            throw new ServiceException("Error on creating folder " + validFolderPath + "!", ServiceExceptionKind.GeneralWebDavError);
                    }

                    // This is reached only for error codes not listed in the switch. It is not a
                    // ServiceException, so it goes to HandleException.
                    throw new NotSupportedException();
                }

                if (IsTracingEnabled)
                {
                    this.TraceServiceCallEnd(stopwatch, scope);
                }
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception exc)
            {
                this.HandleException(scope, exc);
            }
        }

        public async Task Save(FolderProperties folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException(nameof(folder));
            }

            this.CheckArgumentIsFolder(folder.ObjectToUpdate);

            var scope = string.Format(ScopePrefix, nameof(Save));

            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, $"Save properties for {folder.ObjectToUpdate.Path}");
                }

                // All tags are read once. The same list is used for the column cache and the tag
                // update.
                var allTags = await this.tagHelper.AllTags();

                // Null remove or set lists become empty lists, so the extra meta tags below can
                // always be added.
                var updateFolderTagsArgument = new UpdateObjectTags
                {
                    ObjectToUpdate = folder.ObjectToUpdate,
                    RemoveTags = folder.RemoveTags ?? new List<string>(),
                    SetTags = folder.SetTags ?? new List<TagValue>()
                };

                // Each of these optional settings becomes one more tag value in the same single
                // update. Empty or null settings leave the stored value untouched.
                if (folder.FolderTagsOrder?.Any() == true)
                {
                    updateFolderTagsArgument.SetTags.Add(this.GetFolderMetatagOrderValue(folder.FolderTagsOrder));
                }

                if (folder.DocumentTags?.Any() == true)
                {
                    updateFolderTagsArgument.SetTags.Add(this.GetFileMetatagsValue(folder.DocumentTags));
                }

                if (folder.ColumnIds?.Any() == true)
                {
                    updateFolderTagsArgument.SetTags.Add(this.GetViewColumnsValue(folder.ColumnIds));
                    // The column cache is filled before the server update. If UpdateFolderTags
                    // then fails, the cache already holds the new columns.
                    this.CacheNewColumns(folder.ObjectToUpdate, folder.ColumnIds, allTags);
                }

                if (!string.IsNullOrEmpty(folder.TemplatePath))
                {
                    updateFolderTagsArgument.SetTags.Add(this.GetTemplateValue(folder.TemplatePath));
                }

                await this.UpdateFolderTags(updateFolderTagsArgument, allTags);

                if (IsTracingEnabled)
                {
                    this.TraceServiceCallEnd(stopwatch, scope);
                }
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception exc)
            {
                this.HandleException(scope, exc);
            }
        }

        private void CacheNewColumns(ObjectDescriptor folder, List<string> columnIds, List<Models.Administration.Tags.Tag> allTags)
        {
            var key = this.GetColumnsFolderCacheKey(folder);
            var columns = this.MapFolderColumns(allTags, columnIds);
            this.cacheHelper.Put(key, columns);
        }

        public async Task SetFoldersTags(UpdateFoldersTags foldersTags)
        {
            if (foldersTags == null)
            {
                throw new ArgumentNullException(nameof(foldersTags));
            }

            if (foldersTags.FoldersToUpdate == null)
            {
                throw new ArgumentNullException(nameof(foldersTags.FoldersToUpdate));
            }

            var scope = string.Format(ScopePrefix, nameof(SetFoldersTags));

            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, "Set folder tags for 2 or more folders");
                }

                var allTags = await this.tagHelper.AllTags();
                // Only the tag-order and file-meta-tag properties are read, and only for the
                // folder itself (depth zero). All reads run in parallel.
                var tagsOrderProperties = foldersTags.FoldersToUpdate.Select(f => this.webDavHelper.Client.PropertyFind(
                    f.Path,
                    Depth.CurrentOnly,
                    new List<PropertyToFind> { PropertiesToFind.FolderMetaTagOrder, PropertiesToFind.FileMetaTags })).ToList();

                await Task.WhenAll(tagsOrderProperties);

                // Each folder's properties are found by matching the returned path to the folder
                // path. If nothing matches, null is passed to SetFolderTags.
                await Task.WhenAll(foldersTags.FoldersToUpdate.Select(f =>
                    this.SetFolderTags(f, foldersTags, tagsOrderProperties.FirstOrDefault(p => p.Result.FoundObjects?.FirstOrDefault()?.Path == f.Path)?.Result.FoundObjects.FirstOrDefault(), allTags)));

                if (IsTracingEnabled)
                {
                    this.TraceServiceCallEnd(stopwatch, scope);
                }
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception exc)
            {
                this.HandleException(scope, exc);
            }
        }

#if false // another version: FoldersService.TemplatesForFolder.cs builds the fuller TemplatesForFolder
        public async Task<List<Template>> TemplatesForFolder(ObjectDescriptor parentFolder)
        {
            var templates = await this.AllTemplates();

            // Only a null parent gets templates. Any given folder gets an empty list.
            if (parentFolder == null)
            {
                // Templates named "Default" in any case are returned. Otherwise only the first
                // listed template is returned, and none if the list is empty.
                if (templates.Any(t => t.DisplayName.Equals("Default", StringComparison.OrdinalIgnoreCase)))
                {
                    return templates.Where(t => t.DisplayName.Equals("Default", StringComparison.OrdinalIgnoreCase)).ToList();
                }

                if (templates.Any())
                {
                    return new List<Template> { templates[0] };
                }
            }

            return new List<Template>();
        }
#endif

        public async Task<List<Template>> AllTemplates()
        {
            // The listing runs synchronously. Task.FromResult only wraps the finished list.
            return await Task.FromResult(
                this.fileSystemHelper.ListFolderFiles(this.fileSystemHelper.LocalName(ObjectDescriptors.Templates), "template.xml").Select(
                    f =>
                        {
                            var template = new Template();
                            // The display name is the file name with "template.xml" and trailing
                            // dots removed, so "Invoice.template.xml" becomes "Invoice".
                            template.DisplayName = this.fileSystemHelper.DocumentName(f)
                                .Replace("template.xml", string.Empty).TrimEnd('.');
                            template.Path =
                                new DavPath(
                                    this.fileSystemHelper.ServerDocumentPath(
                                        f,
                                        "/BrasaRioConfig/Templates/"));
                            return template;
                        }).ToList());
        }
        public async Task<bool> FolderIsAccessible(ObjectDescriptor folder)
        {
            return (await this.webDavHelper.Client.PropertyFind(folder.Path, Depth.CurrentOnly, new List<PropertyToFind> { PropertiesToFind.DisplayName })).Success;
        }
    }
}

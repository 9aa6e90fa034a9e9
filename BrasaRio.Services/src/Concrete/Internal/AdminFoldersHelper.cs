using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Models;
using BrasaRio.WebDavClient.Models;

namespace BrasaRio.Services.Concrete.Internal
{
    /// <summary>
    /// Provides methods to work with admin folders.
    /// </summary>
    public class AdminFoldersHelper
    {
        private readonly ICacheHelper cacheHelper;
        private readonly WebDavHelper webDavHelper;

        /// <summary>
        /// Initializes a new instance of the AdminFoldersHelper class.
        /// </summary>
        /// <param name="cacheHelper">The cacheHelper instance</param>
        /// <param name="webDavHelper">The webDavHelper instance</param>
        public AdminFoldersHelper(ICacheHelper cacheHelper, WebDavHelper webDavHelper)
        {
            this.cacheHelper = cacheHelper;
            this.webDavHelper = webDavHelper;
        }

        /// <summary>
        /// Checks if the folder and its parent folders are set as admin folders.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <returns>True if folder or one of its parent folders is admin folder, otherwise false.</returns>
        internal async Task<bool> FolderIsAdmin(ExtendedObjectDescriptor folder)
        {
            // A cached value, true or false, is returned without querying the server, so later
            // changes on the server are not seen until the cache entry is gone.
            var cachedValue = cacheHelper.GetValue<bool>(FolderIsAdminCacheKey(folder.Path));

            if (cachedValue != null)
            {
                return cachedValue.Value;
            }

            // The parent chain is checked only when the folder itself is not marked as an admin
            // folder.
            bool result = folder.IsAdminFolder || await ParentFolderIsAdmin(folder);

            cacheHelper.PutValue(FolderIsAdminCacheKey(folder.Path), result);

            return result;
        }

        /// <summary>
        /// Sets the IsAdminFolder property depending on <paramref name="parentFolder"/> (<see cref="ListViewItem"/> Type is not Document)
        /// </summary>
        /// <param name="itemsList">List of <see cref="ListViewItem"/></param>
        /// <param name="parentFolder">The parent object descriptor</param>
        internal async Task SetIsAdminFolder(List<ListViewItem> itemsList, ExtendedObjectDescriptor parentFolder)
        {
            // Only non-document items that are not already admin folders can be changed, and they
            // can only be switched to true, never back to false.
            var notAdminFolders = itemsList.Where(i => i.Type != ObjectType.Document && !i.IsAdminFolder).ToList();

            if (parentFolder.IsAdminFolder)
            {
                notAdminFolders.ForEach(f => { f.IsAdminFolder = true; });
            }
            else if (await ParentFolderIsAdmin(parentFolder))
            {
                notAdminFolders.ForEach(f => { f.IsAdminFolder = true; });
            }

            // Every non-document item is cached, including those that stay false; values already
            // in the cache are not overwritten.
            CacheFolderIsAdminValues(itemsList);
        }

        private string FolderIsAdminCacheKey(string path)
        {
            return $"{path}IsAdmin";
        }

        private string FolderIsAdminCacheKey(DavPath path)
        {
            return $"{path}IsAdmin";
        }

        private async Task<bool> ParentFolderIsAdmin(ObjectDescriptor parentFolder)
        {
            ObjectDescriptor parent = parentFolder.Parent;
            var parentFoldersWithoutCache = new List<ObjectDescriptor>();
            var anyParentIsAdminFolder = false;

            // Walks up the parents until the root; the root itself is never checked, and a cached
            // true ends the walk early.
            while (parent != null && parent.Path != ObjectDescriptors.Root.Path)
            {
                var res = cacheHelper.GetValue<bool>(FolderIsAdminCacheKey(parent.Path));

                if (res == null)
                {
                    parentFoldersWithoutCache.Add(parent);
                }
                else if (res.Value)
                {
                    anyParentIsAdminFolder = true;
                    // Setting parent to null together with the null-conditional below ends the
                    // loop.
                    parent = null;
                }

                parent = parent?.Parent;
            }

            if (!anyParentIsAdminFolder && parentFoldersWithoutCache.Any())
            {
                List<Task<PropertyFindResult>> tasks = parentFoldersWithoutCache.Select(f =>
                    webDavHelper.Client.PropertyFind(
                        f.Path,
                        Depth.CurrentOnly,
                        new List<PropertyToFind>
                        {
                            PropertiesToFind.AdminFolder
                        })).ToList();

                // The uncached parents are queried in parallel, each with depth zero and only the
                // admin-folder property.
                await Task.WhenAll(tasks);

                foreach (Task<PropertyFindResult> task in tasks)
                {
                    var objectProps = task.Result.FoundObjects.FirstOrDefault();
                    // A folder counts as an admin folder only if the server returns the
                    // "BRASARIO:admin-folder" property for it.
                    var isAdminFolder = objectProps != null && objectProps.FoundProperties.Any(p => p.Id == "BRASARIO:admin-folder");

                    if (objectProps != null)
                    {
                        // The server reply is cached under the path it returned, so later lookups
                        // can skip the request; a request with no returned object caches nothing.
                        cacheHelper.PutValue(FolderIsAdminCacheKey(objectProps.Path), isAdminFolder);
                    }

                    if (isAdminFolder)
                    {
                        anyParentIsAdminFolder = true;
                    }
                }
            }

            return anyParentIsAdminFolder;
        }

        private void CacheFolderIsAdminValues(List<ListViewItem> itemsList)
        {
            itemsList.ForEach(i =>
            {
                if (i.Type != ObjectType.Document)
                {
                    var key = FolderIsAdminCacheKey(i.Path);

                    if (cacheHelper.GetValue<bool>(key) == null)
                    {
                        cacheHelper.PutValue(key, i.IsAdminFolder);
                    }
                }
            });
        }
    }
}

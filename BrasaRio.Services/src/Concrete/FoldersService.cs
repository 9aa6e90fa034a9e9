using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Concrete.Internal;
using BrasaRio.Services.Concrete.Internal.Tags;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Administration.Tags;
using BrasaRio.Services.Models.Tags;
using BrasaRio.WebDavClient.Models;
using BrasaRio.WebDavClient.Models.ErrorCodes;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace BrasaRio.Services.Concrete
{
    public partial class FoldersService : BaseService, IFoldersService
    {
        private const string ScopePrefix = "FoldersService.{0}";
        private readonly WebDavHelper webDavHelper;
        private readonly TagHelper tagHelper;
        private readonly TagValueConverter tagValueConverter;
        private readonly DetailsHelper detailsHelper;
        private readonly IContext context;
        private readonly ICacheHelper cacheHelper;
        private readonly RecentDocumentsHelper recentDocumentsHelper;
        private readonly IFileSystemHelper fileSystemHelper;
        private readonly FavoritesHelper favoritesHelper;
        private readonly AdminFoldersHelper adminFoldersHelper;
        private readonly BatchPropertyFindHelper batchPropertyFindHelper;

        public FoldersService(
            WebDavHelper webDavHelper,
            TagHelper tagHelper,
            TagValueConverter tagValueConverter,
            DetailsHelper detailsHelper,
            IContext context,
            ILogger logger,
            ICacheHelper cacheHelper,
            RecentDocumentsHelper recentDocumentsHelper,
            IFileSystemHelper fileSystemHelper,
            FavoritesHelper favoritesHelper,
            AdminFoldersHelper adminFoldersHelper,
            BatchPropertyFindHelper batchPropertyFindHelper)
            : base(context, logger)
        {
            this.webDavHelper = webDavHelper;
            this.tagHelper = tagHelper;
            this.tagValueConverter = tagValueConverter;
            this.detailsHelper = detailsHelper;
            this.cacheHelper = cacheHelper;
            this.recentDocumentsHelper = recentDocumentsHelper;
            this.fileSystemHelper = fileSystemHelper;
            this.favoritesHelper = favoritesHelper;
            this.adminFoldersHelper = adminFoldersHelper;
            this.batchPropertyFindHelper = batchPropertyFindHelper;
            this.context = context;
        }

        public async Task<FolderDetails> Details(ObjectDescriptor folder)
        {
            CheckArgumentIsFolder(folder);
            string scope = String.Format(ScopePrefix, "Details");
            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, $"Folder '{folder.Path}'");
                }

                // A null path returns null after tracing starts, so no end trace is written for
                // it.
                if (folder.Path == null)
                {
                    return null;
                }

                List<TagValueDetailed> folderTags = await detailsHelper.GetFolderTagValues(folder.Path);

                FolderDetails result = new FolderDetails()
                {
                    Path = folder.Path,
                    Tags = folderTags,
                };

                // The name comes from the display-name tag; a null value leaves the name null.
                result.Name = result.Tags.FirstOrDefault(t => t?.Tag?.Id == "DAV:displayname")?.Value?.ToString();

                // A folder counts as checked out whenever the checked-out-user tag is present,
                // whatever its value.
                result.IsCheckedOut = folderTags.Any(t => t.Tag?.Id == "BRASARIO:checked-out-user");

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope, null);
                }

                return result;
            }
            catch (Exception exception)
            {
                HandleException(scope, exception);
                return null;
            }
        }

        public async Task<List<ListViewItem>> Refresh(RefreshOptions options)
        {
            CheckArgumentIsValidRefreshOptions(options);
            string scope = String.Format(ScopePrefix, "Refresh");
            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, "Refresh column values for " + String.Join(",", options.Objects));
                }

                List<ListViewItem> refreshedItems = new List<ListViewItem>();

                // Only the requested columns plus mandatory properties are fetched per object,
                // keeping each request small.
                List<PropertyToFind> propertiesToFind = options.Columns.Select(c => new PropertyToFind() { Name = c.Name, Namespace = c.Namespace }).ToList();

                AddMandatoryProperties(propertiesToFind);

                List<Tag> tags = await tagHelper.AllTags();

                List<string> columnIds = options.Columns.Select(c => c.Id).ToList();
                List<Tag> columnTags = tags.Where(t => columnIds.Contains(t.Descriptor.Id)).ToList();

                // One request per object is started at once and all run concurrently.
                List<Task<PropertyFindResult>> objectProperties = options.Objects.Select(o => webDavHelper.Client.PropertyFind(o.Path, Depth.CurrentOnly, propertiesToFind)).ToList();

                await Task.WhenAll(objectProperties);

                // Every request is awaited before checking, so one failure discards all results.
                // Only the first failing error code is reported.
                List<Task<PropertyFindResult>> errors = objectProperties.Where(p => !p.Result.Success).ToList();
                if (errors.Any())
                {
                    ThrowPropertiesFindException(errors.First().Result.ErrorCode);
                }

                // Objects that returned no found entry are dropped, so the result can be shorter
                // than options.Objects and rows are not matched by index.
                foreach (Task<PropertyFindResult> property in objectProperties)
                {
                    FoundObject propertyFoundObject = property.Result.FoundObjects.FirstOrDefault();
                    if (propertyFoundObject != null)
                    {
                        refreshedItems.Add(GetListViewItem(propertyFoundObject, options.Columns, columnTags));
                    }
                }

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope, null);
                }

                return refreshedItems;
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception exception)
            {
                HandleException(scope, exception);
                return null;
            }
        }

        public async Task<bool> FolderIsAdmin(ObjectDescriptor folder)
        {
            // The folder counts as admin when it or one of its parents is an admin folder.
            return await adminFoldersHelper.FolderIsAdmin(new ExtendedObjectDescriptor { Path = folder.Path, IsAdminFolder = await FolderIsAdminFolder(folder) });
        }

        public async Task<List<ObjectDescriptor>> ListAllFolderFiles(ObjectDescriptor folder)
        {
            CheckArgumentIsFolder(folder);
            string scope = String.Format(ScopePrefix, "ListAllFolderFiles");
            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, $"List folder's {folder.Path} content");
                }

                // Every known tag is requested, although only paths are returned; the request
                // covers the whole subtree.
                List<PropertyToFind> propertiesToFind = (await tagHelper.AllTags()).Select(c => new PropertyToFind() { Name = c.Descriptor.Name, Namespace = c.Descriptor.Namespace }).ToList();

                PropertyFindResult propertyFindResult = await webDavHelper.Client.PropertyFind(folder.Path, Depth.Infinity, propertiesToFind);

                if (!propertyFindResult.Success)
                {
                    ThrowPropertiesFindException(propertyFindResult.ErrorCode, folder.Path.ToString());
                }

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope, null);
                }

                // The result may include the folder itself as well as every descendant.
                return propertyFindResult.FoundObjects.Select(o => new ObjectDescriptor() { Path = o.Path }).ToList();
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception exception)
            {
                HandleException(scope, exception);
                return null;
            }
        }

        public async Task<bool> FolderAlreadyExists(ObjectDescriptor folder)
        {
            PropertyFindResult folderFindResult = await webDavHelper.Client.PropertyFind(folder.Parent.Path, Depth.Children, new List<PropertyToFind>() { PropertiesToFind.DisplayName });
            string requestedFolderName = fileSystemHelper.FolderName(folder.Path.ToString()).ToLower();
            // The comparison is case-insensitive on the folder name only. The folder's own path is
            // excluded so renaming to the same name is not a duplicate. A failed lookup, including
            // a missing parent, reports false rather than throwing.
            return folderFindResult.Success && folderFindResult.FoundObjects.Where(o => o.Path != folder.Path).Select(o => fileSystemHelper.FolderName(o.Path.ToString()).ToLower()).Contains(requestedFolderName);
        }

#if false // another version: FoldersService.Browse.cs builds the fuller Browse
        public async Task<ListView> Browse(BrowseCriteria criteria)
        {
            CheckArgumentIsValidBrowseCriteria(criteria);

            string scope = String.Format(ScopePrefix, "Browse");

            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope);
                }

                DateTime start = DateTime.Now;

                List<ITagDescriptor> columns = await Columns(criteria.Folder);

                // Refresh is called with the folder and its columns. Its result is the starting
                // list that the browse actions below may replace.
                ListView list = new ListView(await Refresh(new RefreshOptions(criteria.Folder, columns)))
                {
                    Columns = columns
                };

                DateTime end = DateTime.Now;
                Logger.Debug("FoldersService.Browse for folder {folderPath} finished at {time}ms.", criteria.Folder.Path, (end - start).TotalMilliseconds);

                // Admin and AdminFolder build their list from the criteria alone, discarding the
                // refreshed list above. RecentDocuments and Favorites transform it instead.
                switch (criteria.BrowseAction)
                {
                    case BrowseCriteria.BrowseActions.RecentDocuments:
                        list = recentDocumentsHelper.BrowseRecent(list, criteria.Folder.Path);
                        break;
                    case BrowseCriteria.BrowseActions.Favorites:
                        // Favorites receives the default columns as well as the folder's own, so
                        // favourite items can be shown with either layout.
                        list = await favoritesHelper.BrowseFavorites(list, criteria.Folder.Path, GetDefaultColumns(await tagHelper.AllTags()), columns);
                        break;
                    case BrowseCriteria.BrowseActions.Admin:
                        list = await adminFoldersHelper.BrowseAdmin(criteria);
                        break;
                    case BrowseCriteria.BrowseActions.AdminFolder:
                        list = (await adminFoldersHelper.BrowseFolder(criteria)).ListView;
                        break;
                    default:
                        break;
                }

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope, list);
                }
                return list;
            }
            catch (Exception exception)
            {
                // The exception is checked as a property-find failure before the generic handling;
                // the return value of null is reached only if neither throws.
                CheckPropertiesFindResult(scope, exception);
                HandleException(scope, exception);
                return null;
            }
        }
#endif

#if false // another version: FoldersService.ColumnsAndDocumentTags.cs builds the fuller Columns
        public async Task<List<ITagDescriptor>> Columns(ObjectDescriptor folder)
        {
            CheckArgumentIsFolder(folder);

            string scope = String.Format(ScopePrefix, "Columns");
            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, $"Columns of folder {folder.Path}");
                }

                var columnsCacheKey = GetColumnsFolderCacheKey(folder);
                // A cached list is returned before TraceServiceCallEnd, so cache hits produce no
                // end trace.
                List<ITagDescriptor> resultColumns = cacheHelper.Get<List<ITagDescriptor>>(columnsCacheKey);
                // The cached list instance itself is returned, so a caller that modifies it
                // changes what later calls receive.
                if (resultColumns != null)
                { //use cache
                    return resultColumns;
                }
                else
                {
                    resultColumns = await GetFolderColumns(folder);
                    // A null result from GetFolderColumns is stored and then looks like a cache
                    // miss on the next call.
                    cacheHelper.Put(columnsCacheKey, resultColumns);
                }

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope, null);
                }

                return resultColumns;
            }
            catch (Exception exception)
            {
                HandleException(scope, exception);
                return null;
            }
        }
#endif

        private string GetColumnsFolderCacheKey(ObjectDescriptor folder)
        {
            // The key depends only on the folder path, so a changed column order is not seen until
            // this entry is replaced.
            return $"columns_{folder.Path}";
        }

#if false // used only by the Columns of another version (above)
        private async Task<List<ITagDescriptor>> GetFolderColumns(ObjectDescriptor folder)
        {
            (List<Tag> tags, PropertyFindResult propertiesResult) = await batchPropertyFindHelper.AllTagsAndProperties(folder.Path, Depth.CurrentOnly, null);

            // FoundObjects[0] assumes a Depth.CurrentOnly query returns the folder itself as the first
            // entry; an empty result throws here.
            PropertyFound propertyFound = propertiesResult.FoundObjects[0].FoundProperties.FirstOrDefault(p => p.Id == "BRASARIO:folder-meta-tag-order");
            object columnsOrder = propertyFound?.Value;
            List<ITagDescriptor> resultColumns = null;
            if (columnsOrder != null)
            {
                resultColumns = new List<ITagDescriptor>();
                tagValueConverter.GetFolderMetatagsOrder(columnsOrder).ForEach(t =>
                {
                    PropertyFound property = propertiesResult.FoundObjects[0].FoundProperties.FirstOrDefault(p => p.Id == t.Id);
                    Tag tag = tags.FirstOrDefault(a => a.Descriptor.Id == t.Id);

                    // A column is kept only if the folder actually has that property. Unknown tags
                    // are kept; known tags must be editable and usable as a column.
                    if (property != null && (tag == null || (tag.IsEditable && tag.CanUseAsColumn)))
                    {
                        resultColumns.Add(new TagDescriptor(property));
                    }
                });
            }

            // A null list means the folder has no order property and falls back to the defaults.
            // An order that filters down to nothing stays an empty list and does not fall back.
            if (resultColumns == null)
            {
                resultColumns = GetDefaultColumns(tags);
            }

            return resultColumns;
        }
#endif

        public async Task<List<ITagDescriptor>> DefaultColumnDescriptors()
        {
            string scope = String.Format(ScopePrefix, "DefaultColumnDescriptors");
            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope);
                }

                List<Tag> tags = await tagHelper.AllTags();

                List<ITagDescriptor> defaultColumnDescriptors = GetDefaultColumns(tags);

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope, null);
                }

                return defaultColumnDescriptors;
            }
            catch (Exception exception)
            {
                HandleException(scope, exception);
                return null;
            }
        }

        public async Task<List<ITagDescriptor>> NameColumn()
        {
            string scope = String.Format(ScopePrefix, "NameColumn");
            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, "Name columns " + string.Join(",", Tags.DefaultColumnsWithNamespaces.All));
                }

                List<Tag> tags = await tagHelper.AllTags();

                // This returns at most the display-name descriptor, and nothing if that tag cannot
                // be used as a column.
                List<ITagDescriptor> nameColumnDescriptors = tags.Where(t => "DAV:displayname" == t.Descriptor.Id && t.CanUseAsColumn).Select(t => t.Descriptor).ToList();

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope, null);
                }

                return nameColumnDescriptors;
            }
            catch (Exception exception)
            {
                HandleException(scope, exception);
                return null;
            }
        }

        public async Task<List<Column>> DefaultColumns()
        {
            string scope = String.Format(ScopePrefix, "DefaultColumns");
            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, "Default columns " + string.Join(",", Tags.DefaultColumnsWithNamespaces.All));
                }

                List<Tag> tags = await tagHelper.AllTags();

                // A default column appears only if its tag exists and can be used as a column, in
                // tag-list order rather than default-list order.
                List<Column> defaultColumns = tags.Where(t => Tags.DefaultColumnsWithNamespaces.All.Contains(t.Descriptor.Id) && t.CanUseAsColumn).Select(t => new Column(t)).ToList();

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope, null);
                }

                return defaultColumns;
            }
            catch (Exception exception)
            {
                HandleException(scope, exception);
                return null;
            }
        }

#if false // another version: FoldersService.ColumnsAndDocumentTags.cs builds the fuller DocumentTags
        public async Task<List<ObjectTag>> DocumentTags(ObjectDescriptor folder)
        {
            CheckArgumentIsFolder(folder);
            string scope = String.Format(ScopePrefix, "DocumentTags");
            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, $"Document tags for folder '{folder.Path}'");
                }

                DavPath documentsCollectionUrl = context.DocumentsCollectionUrl;
                // This rejects folders outside the documents collection before any server request
                // is made.
                webDavHelper.CheckDavPathIsInDocumentsCollection(folder.Path, documentsCollectionUrl);

                (List<Tag> tags, PropertyFindResult allPropertyValuesResult) = await batchPropertyFindHelper.AllTagsAndProperties(folder.Path, Depth.CurrentOnly);

                // FoldersService.FoundObjects[0] assumes the folder itself is the first entry
                // returned.
                List<ObjectTag> folder2Tags = ObjectTag.Parse(tags, allPropertyValuesResult.FoundObjects[0].FoundProperties);

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope, null);
                }

                return folder2Tags;
            }
            catch (Exception exception)
            {
                HandleException(scope, exception);
                return null;
            }
        }
#endif

        public async Task<List<TagValue>> FolderTagValues(ObjectDescriptor folder)
        {
            CheckArgumentIsFolder(folder);

            string scope = String.Format(ScopePrefix, "FolderTagValues");
            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, $"Folder tag values for {folder.Path}");
                }

                List<TagValue> results = new List<TagValue>();

                PropertyFindResult properties = await webDavHelper.Client.PropertyFind(folder.Path, Depth.CurrentOnly, null);
                // A missing folder gives an empty list instead of an error. Any other failure
                // throws a ServiceException, which the catch below lets through.
                if (!properties.Success)
                {
                    if (properties.ErrorCode == PropertyFindErrorCode.NotFound)
                    {
                        return results;
                    }
                    else
                    {
                        ThrowPropertiesFindException(properties.ErrorCode, folder.Path.ToString());
                    }
                }

                List<Tag> allTags = await tagHelper.AllTags();

                List<PropertyFound> foundProperties = properties.FoundObjects[0].FoundProperties;

                //Add tags in order meta tag
                    object metaTagsOrder = foundProperties?.FirstOrDefault(p => p.Id == "BRASARIO:folder-meta-tag-order")?.Value;

                // Values named in the folder's order property come first, in that order, even for
                // tags not found in the tag list.
                if (metaTagsOrder != null)
                {
                    tagValueConverter.GetFolderMetatagsOrder(metaTagsOrder).ForEach(t =>
                    {
                        PropertyFound property = foundProperties.FirstOrDefault(p => p.Id == t.Id);
                        Tag tag = allTags.FirstOrDefault(a => a.Descriptor.Id == t.Id);
                        if (property != null)
                        {
                            results.Add(tagValueConverter.GetTagValue(tag, property));
                        }
                    });
                }

                //Add all others to the end (can happen if two users are editing folder where they have different tags assigned)
                foundProperties?.ForEach(p =>
                {
                    // The privilege set and the order property are internal values and are never
                    // listed as tag values.
                    if (p.Id != "DAV:current-user-privilege-set" && p.Id != "BRASARIO:folder-meta-tag-order")
                    {
                        Tag tag = allTags.FirstOrDefault(a => a.Descriptor.Id == p.Id);

                        // This skips ids already added from the order property, so each property
                        // appears at most once.
                        if (results.All(t => t.Id != p.Id))
                        {
                            // Unknown tags are always kept. Known tags must be editable and usable
                            // on folders. This rule differs from column selection, which checks
                            // CanUseAsColumn.
                            if (tag == null || (tag.IsEditable && tag.CanUseForFolder))
                            {
                                TagValue tagValue = tagValueConverter.GetTagValue(tag, p);
                                results.Add(tagValue);
                            }
                        }
                    }
                });

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope, null);
                }

                return results;
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception exception)
            {
                HandleException(scope, exception);
                return null;
            }
        }
    }
}

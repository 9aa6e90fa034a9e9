/*
 * Handles server folders: details, browsing and refreshing listings, column and tag definitions,
 * renaming, moving, deep copying, duplicating, creating and saving, templates, access checks, and
 * turning a Guid string into a path.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Tags;

namespace BrasaRio.Services.Abstracts
{
    public interface IFoldersService
    {
        Task<FolderDetails> Details(ObjectDescriptor folder);

        Task<List<ListViewItem>> Refresh(RefreshOptions options);

        Task<ListView> Browse(BrowseCriteria criteria);

        Task<List<ITagDescriptor>> Columns(ObjectDescriptor folder);

        Task<List<ITagDescriptor>> DefaultColumnDescriptors();

        Task<List<Column>> DefaultColumns();

        Task<List<ITagDescriptor>> NameColumn();

        Task<List<ObjectTag>> DocumentTags(ObjectDescriptor folder);

        Task<List<TagValue>> FolderTagValues(ObjectDescriptor folder);

        Task<Dictionary<ObjectDescriptor, List<TagValue>>> FoldersTagValues(List<ObjectDescriptor> folders);

        Task Rename(ObjectDescriptor objectToRename, string newName, IProgress progress);

        /// <summary>
        /// Move and DeepCopy share a signature: named items, the names already present at the
        /// destination, the destination and progress, and both return MovedObjectDescriptor
        /// entries.
        /// </summary>
        Task<List<MovedObjectDescriptor>> Move(List<NamedObjectDescriptor> items, List<string> existingObjects, ObjectDescriptor moveDestination, IProgress progress);

        Task<List<MovedObjectDescriptor>> DeepCopy(List<NamedObjectDescriptor> items, List<string> existingObjects, ObjectDescriptor moveDestination, IProgress progress);

        /// <summary>
        /// Unlike Move and DeepCopy, it takes no progress and returns no list.
        /// </summary>
        Task CopyLatestVersion(List<NamedObjectDescriptor> items, ObjectDescriptor moveDestination);

        Task Duplicate(List<NamedObjectDescriptor> items);

        Task Create(ObjectDescriptor folder);

        Task Save(FolderProperties folder);

        Task SetFoldersTags(UpdateFoldersTags foldersTags);

        Task<List<Template>> AllTemplates();

        Task<List<Template>> TemplatesForFolder(ObjectDescriptor parentFolder);

        Task<bool> FolderIsAccessible(ObjectDescriptor folder);

        Task<bool> FolderIsAdmin(ObjectDescriptor folder);

        Task<List<ObjectDescriptor>> ListAllFolderFiles(ObjectDescriptor folder);

        Task<bool> FolderAlreadyExists(ObjectDescriptor folder);

        Task<string> GetPathFromGuid(string guid);
    }
}

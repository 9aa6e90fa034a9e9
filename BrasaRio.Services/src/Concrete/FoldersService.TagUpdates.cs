/*
 * Builds and writes folder tag updates over WebDav. It resolves guids to paths and creates the
 * TagValue entries for the special folder properties: tag order, file metatags, view columns and
 * template. SetFolderTags copies a folder's requested tags, may add the tag-order entry, and hands
 * the result to UpdateFolderTags. A failed client call or property update throws a
 * ServiceException of kind GeneralWebDavError instead of returning a partial result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Concrete.Internal.Tags;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Administration.Tags;
using BrasaRio.Services.Models.Tags;
using BrasaRio.Services.Models.Version;
using BrasaRio.WebDavClient.Models;
using BrasaRio.WebDavClient.Models.ErrorCodes;
using BrasaRio.Services.Concrete.Internal;

namespace BrasaRio.Services.Concrete
{
    public partial class FoldersService : BaseService, IFoldersService
    {
        public async Task<string> GetPathFromGuid(string guid)
        {
            var getResponse = await webDavHelper.Client.GetPathFromGuid(guid);

            // A failed lookup throws rather than returning null, so callers can always use the
            // returned path.
            if (!getResponse.Success)
            {
                throw new ServiceException(
                    $"Could not get path from guid {guid}!",
                    ServiceExceptionKind.GeneralWebDavError);
            }

            return getResponse.Path;
        }

        private Task<PropertyFindResult> FindChildDisplayNames(DavPath path)
        {
            // Asks only for the display name of the folder's direct children, not deeper
            // descendants.
            return webDavHelper.Client.PropertyFind(
                path,
                Depth.Children,
                new List<PropertyToFind>() { PropertiesToFind.DisplayName });
        }

        private void InsertNoTemplatesOption(List<Template> templates)
        {
            // Goes at index 0 and is preselected, so it is the default choice ahead of any real
            // templates.
            templates.Insert(0, new Template() {DisplayName = "No templates", IsSelected = true });
        }

        private void SetFolderMetaTagOrderIfChanged(
            List<TagValue> setTags,
            PropertyFound tagsOrderProperty,
            UpdateObjectTags updateObjectTags)
        {
            List<string> setTagIds = setTags.Select(t => t.Id).ToList();

            // With no stored order, the requested tag ids become the order. Otherwise only an
            // order that gained new ids comes back, and an empty list means nothing is written.
            List<string> folderTagsOrder = tagsOrderProperty?.Value == null
                ? setTagIds
                : GetTagsOrderForFolder(tagsOrderProperty, setTagIds);

            if(folderTagsOrder.Any())
            {
                updateObjectTags.SetTags.Add(new TagValue()
                {
                    Id = "BRASARIO:folder-meta-tag-order",
                    Value = folderTagsOrder
                });
            }
        }

        private List<string> GetTagsOrderForFolder(PropertyFound tagsOrderProperty, List<string> setTagIds)
        {
            List<TagDescriptor> tags = tagValueConverter.GetFolderMetatagsOrder(tagsOrderProperty.Value);

            List<string> tagsOrder = tags.Select(t => t.Id).ToList();

            // Example: stored order [a, b] with set ids [b, c] gives [a, b, c]. Set ids [a] add
            // nothing, so the method returns an empty list.
            bool anyNewTags = setTagIds.Any(setTagId => !tagsOrder.Contains(setTagId));

            if (anyNewTags)
            {
                tagsOrder.AddRange(
                    setTagIds.Where(setTagId => !tagsOrder.Contains(setTagId)));

                return tagsOrder;
            }

            return new List<string>();
        }

        private TagValue GetFolderMetatagOrderValue(List<string> folderTagsOrder)
        {
            return new TagValue()
            {
                Id = "BRASARIO:folder-meta-tag-order",
                Value = folderTagsOrder
            };
        }

        private TagValue GetFileMetatagsValue(List<FileMetatag> fileMetatags)
        {
            // Keeps only Id and IsRequired from each FileMetatag in the stored value.
            return new TagValue()
            {
                Id = "BRASARIO:filemetatags",
                Value = fileMetatags.Select(f => new Filemetatag() { Id = f.Id, IsRequired = f.IsRequired }).ToList()
            };
        }

        private TagValue GetViewColumnsValue(List<string> columnIds)
        {
            return new TagValue()
            {
                Id = "BRASARIO:viewcolumns",
                Value = columnIds
            };
        }

        private TagValue GetTemplateValue(string templatePath)
        {
            // The stored value is the path as UriBuilder normalises it, so characters such as
            // spaces may come back escaped.
            var uriBuilder = new UriBuilder() { Path = templatePath };

            return new TagValue()
            {
                Id = "Template_Name",
                Value = uriBuilder.Path
            };
        }

        /// <summary>
        /// Sets the common tags on one folder of SetFoldersTags, appending new tag ids to the
        /// folder's stored tag order.
        /// </summary>
        private async Task SetFolderTags(ObjectDescriptor folder, UpdateFoldersTags foldersTags, FoundObject folderProperties, List<Tag> allTags)
        {
            // SetTags is copied with ToList so the order tag added below goes only into this
            // folder's update and does not change the shared foldersTags.SetTags list.
            var update = new UpdateObjectTags { ObjectToUpdate = folder, SetTags = foldersTags.SetTags.ToList(), RemoveTags = new List<string>() };
            SetFolderMetaTagOrderIfChanged(foldersTags.SetTags, folderProperties?.FoundProperties?.FirstOrDefault(p => p.Id == "BRASARIO:folder-meta-tag-order"), update);
            await UpdateFolderTags(update, allTags);
        }

        private async Task UpdateFolderTags(UpdateObjectTags update, List<Tag> allTags)
        {
            // UpdateProperties gets the full tag list, and a false result means the property
            // update failed.
            bool updateResult = await webDavHelper.UpdateProperties(update, allTags);

            if (!updateResult)
            {
                throw new ServiceException(
                    $"Could not update tags {update.ObjectToUpdate.Path}!",
                    ServiceExceptionKind.GeneralWebDavError);
            }
        }
    }
}

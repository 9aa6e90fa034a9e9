/*
 * Reads folder-level WebDAV properties and matches them against the tag catalogue returned by
 * tagHelper.AllTags. DocumentTags loads the folder's file meta-tag property, converts it with
 * tagValueConverter, and joins each entry with its tag definition to build ObjectTag results.
 * Template pick-list values are loaded only when at least one meta-tag exists. FolderIsAdminFolder
 * reports whether a single marker property is present and returns false on any failure. Columns
 * parses the folder's view-columns XML, falls back to the parent folder recursively, and finally
 * to default columns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Concrete.Extensions;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Tags;
using BrasaRio.WebDavClient.Models;
using Constants = BrasaRio.Services.Constants;
using PropertyToFind = BrasaRio.WebDavClient.Models.PropertyToFind;
using Tag = BrasaRio.Services.Models.Administration.Tags.Tag;

namespace BrasaRio.Services.Concrete
{
    /// <summary>
    /// Folders service
    /// </summary>
    public partial class FoldersService : BaseService, IFoldersService
    {
        /// <inheritdoc cref="IFoldersService.DocumentTags(ObjectDescriptor)"/>
        public async Task<List<ObjectTag>?> DocumentTags(ObjectDescriptor folder)
        {
            // The check runs before the try block, so an invalid argument never reaches
            // HandleException.
            CheckArgumentIsFolder(folder);

            var scope = string.Format(ScopePrefix, nameof(DocumentTags));

            try
            {
                Stopwatch? stopwatch = null;

                if (IsTracingEnabled)
                    stopwatch = TraceServiceCallStart(scope, $"Document tags for {folder.Path}");

                var allTags = await tagHelper.AllTags();

                var fileMetaTags = await GetFileMetaTags(folder, allTags);

                // For a null or empty meta-tag list, an empty list is used and
                // TemplatesPossibleValues is not called.
                var templates = fileMetaTags?.Any() ?? false
                    ? await TemplatesPossibleValues()
                    : new List<PickListValue>();

                var result = new List<ObjectTag>();

                if (fileMetaTags != null)
                {
                    foreach (var fileMetaTag in fileMetaTags)
                    {
                        // A meta-tag whose id is missing from the catalogue is skipped without
                        // error.
                        var tag = allTags.FirstOrDefault(t => t.Descriptor.Id == fileMetaTag.Id);

                        if (tag == null)
                            continue;

                        result.Add(new ObjectTag(tag.Descriptor)
                        {
                            IsPicklist = tag.TypeDefinition?.IsPicklist ?? tag?.TypeDefinition?.Type == TagType.Template,
                            IsRequired = fileMetaTag.IsRequired,
                            IsMultiline = tag.TypeDefinition?.IsMultiline ?? false,
                            Type = tag.TypeDefinition?.Type ?? default,
                            PossibleValues = tag.TypeDefinition?.Type == TagType.Template ? templates : tag.TypeDefinition?.Values
                        });
                    }
                }

                if (IsTracingEnabled)
                    TraceServiceCallEnd(stopwatch, scope, null);

                return result;
            }
            catch (ServiceException)
            {
                // ServiceException passes through unchanged. Any other exception goes to
                // HandleException, and null is returned if that call comes back.
                throw;
            }
            catch (Exception e)
            {
                HandleException(scope, e);
                return null;
            }
        }

        /// <inheritdoc cref="IFoldersService.FolderIsAdminFolder(ObjectDescriptor)"/>
        public async Task<bool> FolderIsAdminFolder(ObjectDescriptor folder)
        {
            CheckArgumentIsFolder(folder);

            var scope = string.Format(ScopePrefix, "FolderIsAdmin");

            try
            {
                Stopwatch? stopwatch = null;

                if (IsTracingEnabled)
                    stopwatch = TraceServiceCallStart(scope, $"Check if folder '{folder.Path}' is admin folder");

                var findResult = await webDavHelper.Client
                    .PropertyFind(folder.Path, Depth.CurrentOnly, new List<PropertyToFind> { Constants.PropertiesToFind.AdminFolder });

                if (IsTracingEnabled)
                    TraceServiceCallEnd(stopwatch, scope, null);

                // Tracing has already ended at this point, so a failed lookup still records its
                // end before returning false.
                if (!findResult.Success)
                    return false;

                // Only the first found object is checked. The presence of the property id decides
                // the answer, and its value is ignored.
                return findResult
                    .FoundObjects?
                    .FirstOrDefault()?
                    .FoundProperties?
                    .Any(p => p.Id == "BRASARIO:admin-folder") ?? false;
            }
            catch (Exception)
            {
                // We cannot test that if a folder is admin folder, likely because 
                // there is no BRASARIO namespace defined

                // We are assuming that such folders cannot be admin folder
                return false;
            }
        }

        private async Task<List<FileMetatag>?> GetFileMetaTags(ObjectDescriptor folder, List<Tag> allTags)
        {
            // Starting with an empty list means a missing property or tag definition yields an
            // empty list. The as cast below yields null when the converted value is not a
            // List<FileMetatag>.
            List<FileMetatag>? result = new List<FileMetatag>();

            var propertiesResponse = await webDavHelper.Client
                .PropertyFind(folder.Path, Depth.CurrentOnly, new List<PropertyToFind>() { Constants.PropertiesToFind.FileMetaTags });

            // The error code and path are passed on whenever the WebDAV response reports failure.
            if (!propertiesResponse.Success)
                ThrowPropertiesFindException(propertiesResponse.ErrorCode, folder.Path.ToString());

            // Only an object typed Folder is considered, so properties of other returned objects
            // are ignored.
            var properties = propertiesResponse.FoundObjects!.FirstOrDefault(o => o.Type == FoundObjectType.Folder)?.FoundProperties;
            var property = properties?.FirstOrDefault(p => p.Id == "BRASARIO:filemetatags");
            // The property can only be converted if its own tag definition exists in the
            // catalogue.
            var tag = allTags.FirstOrDefault(t => t.Descriptor.Id == "BRASARIO:filemetatags");

            if (property != null && tag != null)
            {
                result = tagValueConverter.GetTagValue(tag, property).Value as List<FileMetatag>;
            }

            return result;
        }

        /// <inheritdoc cref="IFoldersService.Columns(ObjectDescriptor)"/>
        public async Task<List<ITagDescriptor>> Columns(ObjectDescriptor folder)
        {
            var allTags = await tagHelper.AllTags();

            var result = new List<ITagDescriptor>();
            
            // Setting it from folder view columns
            var folderViewColumnsResult = await webDavHelper.Client.PropertyFind(folder.Path,
                Depth.CurrentOnly,
                new List<PropertyToFind>() { Constants.PropertiesToFind.ViewColumns });
            // Here the property is matched by name and namespace rather than by Id.
            var viewColumnsXml = folderViewColumnsResult.FoundObjects?.FirstOrDefault()?.FoundProperties?.FirstOrDefault(p => p.Name == "viewcolumns" && p.Namespace == "BRASARIO:")?.Value;
            
            if (viewColumnsXml != null)
            {
                // The value is expected to be a sequence of XElement, and its first element is the
                // root. Any other value type passes null to FromXml.
                var viewColumns = viewColumnsXml is IEnumerable<XElement> elements
                    ? elements.First()
                    : null;
                result.FromXml(viewColumns!, allTags);
            }
            else
            {
                // When the folder has no view columns, its parent is tried. Example: /a/b/c has
                // none and /a/b has some, so /a/b's columns are used. Each level costs another
                // AllTags and PropertyFind call.
                if (!string.IsNullOrEmpty(folder.Parent?.Path.ToString()))
                {
                    result.AddRange(await Columns(folder.Parent!));
                }
            }

            // Adding default, if columns still empty
            if (!result.Any())
            {
                // The recursive parent call already adds defaults when its own result is empty.
                // This branch mainly applies at the top folder or when parsed XML yields no
                // columns.
                result.AddRange(GetDefaultColumns(allTags));
            }

            return result;
        }
    }
}

/*
 * Builds per-folder lists of tag values from WebDAV properties and provides argument checks and
 * column and property helpers for the folder service. FoldersTagValues validates every folder,
 * fetches all their properties in one batched depth-zero PROPFIND, loads the full tag list, then
 * fills each folder's list in two passes: first the tags named by the folder's stored meta-tag
 * order, then the remaining properties not yet added. The helpers below derive column descriptors
 * from the tag list and add missing mandatory properties to a property request.
 */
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
using BrasaRio.Services.Models.Administration.Tags;
using BrasaRio.Services.Models.Tags;
using BrasaRio.WebDavClient;
using BrasaRio.WebDavClient.Models;

namespace BrasaRio.Services.Concrete
{
	public partial class FoldersService : BaseService, IFoldersService
	{
		/// <summary>
		/// Result keys are new descriptors built from the paths in the batch response, not the
		/// caller's objects. On a non-service error HandleException is called, and null is returned
		/// if it does not throw.
		/// </summary>
		public async Task<Dictionary<ObjectDescriptor, List<TagValue>>>
			FoldersTagValues(List<ObjectDescriptor> folders)
		{
			// Arguments verification
			foreach (ObjectDescriptor f in folders)
			{
				// Checks run before any request, so a single null entry or document aborts the
				// whole call.
				CheckArgumentIsFolder(f);
			}

			string scope = string.Format(ScopePrefix, "FolderTagValues");

			try
			{
				// sw stays null when tracing is off; the end-of-scope trace is guarded by the same
				// flag.
				Stopwatch sw = null;
				if (IsTracingEnabled)
				{
					string foldersList = string.Join(", ", folders.Select(x => x.Path));

					// Enter tracing scope
					sw = TraceServiceCallStart(scope, $"Folders tag values for {foldersList}");
				}

				Dictionary<ObjectDescriptor, List<TagValue>> result =
					new Dictionary<ObjectDescriptor, List<TagValue>>();

				// Request properties for all folders via PROPFIND (depth = 0, Enhanced PROPFIND)
				var foldersProperties = await batchPropertyFindHelper
					.BatchPropertyFind(folders.Select(f => f.Path).ToList(), Depth.CurrentOnly);

				List<Tag> allTags = await tagHelper.AllTags();

				// Process each folder
				foreach (var folder in foldersProperties)
				{
					List<TagValue> tagsValuesList = new List<TagValue>();
					List<PropertyFound> foundProperties = folder.Value;

					// If folder has custom order of metatags
					var foldermetaTagOrder = foundProperties.FirstOrDefault(p => p.Id == "BRASARIO:folder-meta-tag-order")?.Value;
					// The ordered pass runs first so its order is kept, and the second pass skips
					// those Ids. Example: the order lists B then A, and the found properties are
					// A, B, C; the result is B, A, then C if C passes the editable and folder
					// checks. Ordered entries are added without those checks.
					if (foldermetaTagOrder != null)
					{
						// Return columns according to the order
						tagValueConverter
							.GetFolderMetatagsOrder(foldermetaTagOrder)
							.ForEach(t =>
							{
								var folderColumnValue = foundProperties.FirstOrDefault(p => p.Id == t.Id);
								// tag is null when the Id is not in allTags, and it is passed to
								// the converter as null.
								var tag = allTags.FirstOrDefault(a => a.Descriptor.Id == t.Id);

								if (folderColumnValue != null)
								{
									// Folder metatags values can not be null 
									tagsValuesList.Add(tagValueConverter.GetTagValue(tag, folderColumnValue));
								}
							});
					}

					// Add other metatags which have no order defind on folder
					foundProperties.ForEach(p =>
					{
						// The privilege set and the order property itself are request metadata,
						// not tag values, so they never become entries.
						if (p.Id != "DAV:current-user-privilege-set" &&
							p.Id != "BRASARIO:folder-meta-tag-order")
						{
							// Skip all tags which were already included due custom metatags order
							var tag = allTags.FirstOrDefault(a => a.Descriptor.Id == p.Id);
							// Prevents a second entry for an Id already added by the ordered pass.
							if (tagsValuesList.All(t => t.Id != p.Id))
							{
								// Properties with no matching tag are kept; known tags are added
								// only if editable and usable on folders.
								if (tag == null || (tag.IsEditable && tag.CanUseForFolder))
								{
									// Folder metatags values can not be null 
									TagValue tagValue = tagValueConverter.GetTagValue(tag, p);
									tagsValuesList.Add(tagValue);
								}
							}
						}
					});

					result.Add(new ObjectDescriptor { Path = new DavPath(folder.Key) }, tagsValuesList);
				}

				if (IsTracingEnabled)
				{
					// Leave tracing scope
					TraceServiceCallEnd(sw, scope);
				}

				return result;
			}
			catch (ServiceException)
			{
				// No log on exceptions on business level
				throw;
			}
			catch (Exception exc)
			{
				HandleException(scope, exc);
			}

			return null;
		}

		private async Task<List<PickListValue>> TemplatesPossibleValues()
		{
			List<Template> allTemplates = await AllTemplates();

			// A null template list gives an empty list; the display name serves as both title and
			// value.
			var possibleValues = allTemplates?
				.Select(t => new PickListValue { Title = t.DisplayName, Value = t.DisplayName }).ToList();

			if (possibleValues == null)
			{
				possibleValues = new List<PickListValue>();
			}

			return possibleValues;
		}

		private void CheckArgumentIsFolder(ObjectDescriptor folder)
		{
			if (folder == null)
			{
				throw new ArgumentNullException("folder");
			}

			// Only Document is rejected, so every other object type passes.
			if (folder.Type == ObjectType.Document)
			{
				throw new Exception("Method should be called for folders only!");
			}
		}

		private void CheckArgumentIsValidRefreshOptions(RefreshOptions options)
		{
			if (options == null || options.Columns == null || options.Objects == null)
			{
				throw new ArgumentNullException("options");
			}
		}

		/// <summary>
		/// Keeps tags whose Id is in the default column list and that can be used as columns,
		/// ordered by their position in that list. Example: a default list of X then Y with tags Y,
		/// X, Z gives X, Y; Z is dropped.
		/// </summary>
		private List<ITagDescriptor> GetDefaultColumns(List<Tag> allTags)
		{
			// Get default metatags order
			List<ITagDescriptor> columns = allTags
				.Where(t => Constants.Tags.DefaultColumnsWithNamespaces.All.Contains(t.Descriptor.Id) && t.CanUseAsColumn)
				.OrderBy(t => Constants.Tags.DefaultColumnsWithNamespaces.All.IndexOf(t.Descriptor.Id))
				.Select(t => t.Descriptor)
				.ToList();

			return columns;
		}

		private List<ITagDescriptor> MapFolderColumns(List<Tag> allTags, List<string> columnIds)
		{
			// An unknown Id yields a null entry, so the result keeps the length and positions of
			// columnIds.
			List<ITagDescriptor> columns = columnIds
				.Select(columnId => allTags.FirstOrDefault(t => t.Descriptor.Id == columnId)?.Descriptor).ToList();

			return columns;
		}

		private void AddMandatoryProperties(List<PropertyToFind> propertiesToFind)
		{
			// Each check matches name and namespace, and only missing properties are appended, so
			// the caller's list is changed in place without duplicates.
			if (!propertiesToFind.Any(p => p.Name == "displayname" && p.Namespace == "DAV:"))
			{
				propertiesToFind.Add(PropertiesToFind.DisplayName);
			}

			if (!propertiesToFind.Any(p => p.Name == "checked-out" && p.Namespace == "DAV:"))
			{
				propertiesToFind.Add(PropertiesToFind.CheckedOut);
			}

			if (!propertiesToFind.Any(p => p.Name == "admin-folder" && p.Namespace == "BRASARIO:"))
			{
				propertiesToFind.Add(PropertiesToFind.AdminFolder);
			}

			if (!propertiesToFind.Any(p => p.Name == "EmailNotification" && p.Namespace == "BRASARIO:"))
			{
				propertiesToFind.Add(PropertiesToFind.EmailNotification);
			}

			if (!propertiesToFind.Any(p => p.Name == "checked-out-user" && p.Namespace == "BRASARIO:"))
			{
				propertiesToFind.Add(PropertiesToFind.CheckOutUserName);
			}

			if (!propertiesToFind.Any(p => p.Name == "documentid" && p.Namespace == "BRASARIO:"))
			{
				propertiesToFind.Add(PropertiesToFind.DocumentId);
			}

			if (!propertiesToFind.Any(p => p.Name == "folderid" && p.Namespace == "BRASARIO:"))
			{
				propertiesToFind.Add(PropertiesToFind.FolderId);
			}

			if (!propertiesToFind.Any(p => p.Name == "BackgroundColour" && p.Namespace == "DMUSER:"))
			{
				propertiesToFind.Add(PropertiesToFind.BackgroundColor);
			}

			if (!propertiesToFind.Any(p => p.Name == "ForegroundColour" && p.Namespace == "DMUSER:"))
			{
				propertiesToFind.Add(PropertiesToFind.ForegroundColor);
			}

			if (!propertiesToFind.Any(p => p.Name == "version-name" && p.Namespace == "DAV:"))
			{
				propertiesToFind.Add(PropertiesToFind.VersionNumber);
			}

			if (!propertiesToFind.Any(p => p.Name == "current-user-privilege-set" && p.Namespace == "DAV:"))
			{
				propertiesToFind.Add(PropertiesToFind.CurrentUserPrivelege);
			}
		}
	}
}

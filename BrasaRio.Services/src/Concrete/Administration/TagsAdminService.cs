/*
 * Reads, saves and deletes metatag and tag-group definitions kept as XML files under the MetaTags
 * folder, and patches the shared "tagsCache" entry after each document it writes back. Each public
 * method maps a DAV path to a local file through fileSystemHelper. It then either reads the
 * matching element with TagReader, or loads the document through XmlDocumentHelper, changes it
 * with TagWriter or by removing elements, and writes it back. Checks that run before a delete scan
 * every XML file in the MetaTags folder on disk. List builds a display tree from the cached tags
 * and groups and collects tags whose parent group is unknown into a separate node.
 */
using BrasaRio.Localizations.Properties.Services;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Administration;
using BrasaRio.Services.Concrete.Internal;
using BrasaRio.Services.Concrete.Internal.Tags;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Administration.Tags;
using BrasaRio.Services.Models.Tags;
using BrasaRio.WebDavClient.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace BrasaRio.Services.Concrete.Administration
{
    /// <summary>
    /// Base constructor receives the context and logger; the tracing and exception-handling members
    /// used by every method come from BaseService.
    /// </summary>
    public class TagsAdminService : BaseService, ITagsAdminService
    {
        /// <summary>
        /// Formatted with each method's name into a tracing scope, for example
        /// "Administration.TagsAdminService.LoadTag".
        /// </summary>
        private const string ScopePrefix = "Administration.TagsAdminService.{0}";
        /// <summary>
        /// File name used when a saved tag or group has no file path of its own; combined with the
        /// "/BrasaRioConfig/MetaTags/" folder.
        /// </summary>
        private const string UserTagsFile = "UserTags.xml";

        private readonly IFileSystemHelper fileSystemHelper;
        private readonly TagHelper tagHelper;
        private readonly ICacheHelper cacheHelper;
        private readonly XmlDocumentHelper xmlDocumentHelper;
        private readonly TagWriter tagWriter;
        private readonly TagReader tagReader;

        /// <summary>
        /// Only stores the injected helpers; no file or cache access happens until a method is
        /// called.
        /// </summary>
        public TagsAdminService(IFileSystemHelper fileSystemHelper, ILogger logger, IContext context, TagHelper tagHelper, ICacheHelper cacheHelper, XmlDocumentHelper xmlDocumentHelper, TagWriter tagWriter, TagReader tagReader)
            : base(context, logger)
        {
            this.fileSystemHelper = fileSystemHelper;
            this.tagHelper = tagHelper;
            this.cacheHelper = cacheHelper;
            this.xmlDocumentHelper = xmlDocumentHelper;
            this.tagWriter = tagWriter;
            this.tagReader = tagReader;
        }

        /// <summary>
        /// Returns the parsed tag, or null when the file is unreadable XML, holds no matching
        /// metatag, or a non-service exception is handed to HandleException.
        /// </summary>
        public async Task<Tag> LoadTag(TagDescriptor tagDescriptor)
        {
            var scope = string.Format(ScopePrefix, "LoadTag");

            // These argument checks sit outside the try block, so their exceptions reach the
            // caller instead of going to HandleException.
            if (tagDescriptor.FilePath == null)
            {
                throw new ArgumentNullException("FilePath");
            }

            if (string.IsNullOrEmpty(tagDescriptor.Id))
            {
                throw new ArgumentNullException("Id");
            }

            try
            {
                // The stopwatch exists only when tracing is on, and the matching
                // TraceServiceCallEnd runs only on the normal return path.
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, "Load tag " + tagDescriptor.Id);
                }

                // The descriptor carries a DAV path; LocalName turns it into the local file that
                // LoadFile opens.
                var localPath = fileSystemHelper.LocalName(new ObjectDescriptor { Path = new DavPath(tagDescriptor.FilePath) });

                XDocument tagsXmlDocument = null;
                using (Stream fs = fileSystemHelper.LoadFile(localPath))
                {
                    // A corrupt file leaves tagsXmlDocument null, and the null-conditional lookup
                    // below then yields no tag rather than an error.
                    try
                    {
                        tagsXmlDocument = XDocument.Load(fs);
                    }
                    catch (XmlException)
                    {
                        // ignore corrupt xml file
                    }
                }

                // The id is matched against the tag attribute after every ":" becomes ":/", so an
                // id "a:b" finds an element with tag="a:/b"; only the first match is used.
                var xmlTag = tagsXmlDocument?.Descendants().FirstOrDefault(t => t.Name.LocalName == "metatag" && t.Attribute("tag")?.Value == tagDescriptor.Id.Replace(":", ":/"));

                Tag result = null;
                if (xmlTag != null)
                {
                    // The cached tag data is handed to the reader, and the result keeps the
                    // caller's file path, so a later SaveTag writes it back to the same file.
                    result = tagReader.ReadMetatag(xmlTag, tagHelper.GetTagsCache());
                    result.TagDescriptor.FilePath = tagDescriptor.FilePath;
                }

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope, null);
                }

                // The work is synchronous; Task.FromResult only wraps the result for the async
                // signature.
                return await Task.FromResult(result);
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Non-service failures go to HandleException; if it returns, the caller gets null
                // instead of an exception.
                HandleException(scope, e);
                return null;
            }
        }

        /// <summary>
        /// Writes the tag into its XML file, and when needed its type definition into a separate
        /// file, then refreshes the cached tag; Success is false only when a non-service exception
        /// is handled.
        /// </summary>
        public async Task<TagResult> SaveTag(Tag tag)
        {
            var scope = string.Format(ScopePrefix, "SaveTag");

            if (tag == null)
            {
                throw new ArgumentNullException("tag");
            }

            if (tag.Descriptor == null)
            {
                throw new ArgumentNullException("Descriptor");
            }

            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, "Save tag " + tag.Descriptor.Id);
                }

                var tagResult = new TagResult { Success = true };

                // A tag with no file path goes to "/BrasaRioConfig/MetaTags/UserTags.xml", and
                // that path is stored back on the tag.
                var tagFilePath = string.IsNullOrEmpty(tag.Descriptor.FilePath) ? "/BrasaRioConfig/MetaTags/" + UserTagsFile : tag.Descriptor.FilePath;

                tag.TagDescriptor.FilePath = tagFilePath;
                // A type definition with no file path of its own is written into the tag's file.
                var typeDefinitionFilePath = string.IsNullOrEmpty(tag.TypeDefinition.FilePath) ? tag.TagDescriptor.FilePath : tag.TypeDefinition.FilePath;

                tag.TypeDefinitionModel.FilePath = typeDefinitionFilePath;
                // The comparison ignores case, so "/A/Tags.xml" and "/a/tags.xml" count as the
                // same file.
                var theFileIsTheSame = string.Compare(tagFilePath, typeDefinitionFilePath, StringComparison.InvariantCultureIgnoreCase) == 0;
                var tagFileLocalPath = fileSystemHelper.LocalName(new ObjectDescriptor { Path = new DavPath(tagFilePath) });
                // A null path tells WriteTag that the type definition lives in the tag document;
                // otherwise it gets the local path of the separate typedef file.
                var typedefLocalPath = theFileIsTheSame ? null : fileSystemHelper.LocalName(new ObjectDescriptor { Path = new DavPath(tag.TypeDefinition.FilePath) });

                var tagsXmlDocument = await xmlDocumentHelper.GetLocalXmlContent(tagFileLocalPath);

                // If no document is returned, nothing is written and the cache is left alone, yet
                // the result still reports Success.
                if (tagsXmlDocument != null)
                {
                    await tagWriter.WriteTag(tag, tagsXmlDocument, tagHelper.GetTagsCache(), typedefLocalPath);
                    xmlDocumentHelper.UpdateLocalDocument(tagsXmlDocument, tagFileLocalPath);
                    // The cache is patched only after the document has been handed to
                    // UpdateLocalDocument, so it does not show a tag that was never written.
                    UpdateCacheTags(tag);
                }

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope, null);
                }

                return tagResult;
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception e)
            {
                HandleException(scope, e);

                return new TagResult { Success = false };
            }
        }

        /// <summary>
        /// Same flow as LoadTag, but for a group element; returns null when the file is corrupt or
        /// no group matches.
        /// </summary>
        public async Task<TagGroup> LoadGroup(TagDescriptor groupDescriptor)
        {
            var scope = string.Format(ScopePrefix, "LoadGroup");

            if (groupDescriptor.FilePath == null)
            {
                throw new ArgumentNullException("FilePath");
            }

            if (string.IsNullOrEmpty(groupDescriptor.Id))
            {
                throw new ArgumentNullException("Id");
            }

            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, "Load group " + groupDescriptor.Name);
                }

                var localPath = fileSystemHelper.LocalName(new ObjectDescriptor { Path = new DavPath(groupDescriptor.FilePath) });

                XDocument tagsXmlDocument = null;
                using (Stream fs = fileSystemHelper.LoadFile(localPath))
                {
                    try
                    {
                        tagsXmlDocument = XDocument.Load(fs);
                    }
                    catch (XmlException)
                    {
                        // ignore corrupt xml file
                    }
                }

                // The group id is compared with the group attribute as is, without the ":"
                // rewriting that LoadTag applies.
                var xmlGroup = tagsXmlDocument?.Descendants().FirstOrDefault(t => t.Name.LocalName == "group" && t.Attribute("group")?.Value == groupDescriptor.Id);

                TagGroup result = null;
                if (xmlGroup != null)
                {
                    result = tagReader.ReadTagGroup(xmlGroup, tagHelper.GetTagsCache());
                    result.TagDescriptor.FilePath = groupDescriptor.FilePath;
                }

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope, null);
                }

                return await Task.FromResult(result);
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception e)
            {
                HandleException(scope, e);
                return null;
            }
        }

        /// <summary>
        /// Writes the group into its XML file and refreshes the cached group; returns
        /// FileNotAccessible when TagWriter reports a child file that cannot be edited.
        /// </summary>
        public async Task<TagResult> SaveGroup(TagGroup group)
        {
            var scope = string.Format(ScopePrefix, "SaveGroup");

            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            if (group.Descriptor == null)
            {
                throw new ArgumentNullException("Descriptor");
            }

            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, "Save group " + group.Descriptor.Id);
                }

                var tagResult = new TagResult { Success = true };

                // As in SaveTag, a group without a file path lands in the default UserTags.xml
                // file.
                var tagFilePath = string.IsNullOrEmpty(group.Descriptor.FilePath) ? "/BrasaRioConfig/MetaTags/" + UserTagsFile : group.Descriptor.FilePath;

                group.TagDescriptor.FilePath = tagFilePath;
                var tagFileLocalPath = fileSystemHelper.LocalName(new ObjectDescriptor { Path = new DavPath(tagFilePath) });

                var tagsXmlDocument = await xmlDocumentHelper.GetLocalXmlContent(tagFileLocalPath);

                if (tagsXmlDocument != null)
                {
                    // The existing element is looked up by InternalName and may be null;
                    // WriteTagGroup receives it either way.
                    var element = tagsXmlDocument.Descendants().FirstOrDefault(e => e.Name.LocalName == "group" && e.Attribute("group")?.Value == group.Descriptor.InternalName);
                    // A child's file that cannot be edited stops the save before anything is
                    // written to this file.
                    if (!await tagWriter.WriteTagGroup(group, element, tagsXmlDocument, tagHelper.GetTagsCache()))
                        return new TagResult { Success = false, FileNotAccessible = true };
                    // Reached only after WriteTagGroup succeeds, so the file and the cache stay
                    // unchanged when it fails.
                    xmlDocumentHelper.UpdateLocalDocument(tagsXmlDocument, tagFileLocalPath);
                    UpdateCacheGroups(group);
                }

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope, null);
                }

                return tagResult;
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception ex)
            {
                HandleException(scope, ex);

                return new TagResult { Success = false };
            }
        }

        /// <summary>
        /// Flattens the cached groups, then the cached tags, into list items that record each
        /// item's parent group name and whether it is a group.
        /// </summary>
        private async Task<List<TagListItem>> LoadAllTagsAndGroups()
        {
            var tags = new List<TagListItem>();

            var cache = tagHelper.GetTagsCache();
            var items = new List<TagBase>();
            items.AddRange(cache.Groups);
            items.AddRange(cache.Tags);

            foreach (var item in items)
            {
                // An item counts as protected when its file's document name starts with "_", for
                // example "_System.xml".
                var isProtected = fileSystemHelper.DocumentName(item.TagDescriptor.FilePath).StartsWith("_");

                tags.Add(new TagListItem { TagDescriptor = item.TagDescriptor, IsGroup = item is TagGroup, IsProtected = isProtected, Group = item.ParentGroupName });
            }

            return await Task.FromResult(tags);
        }

        /// <summary>
        /// Removes a metatag from its file, removes its type definition when no other tag uses it,
        /// then drops the tag from the cache.
        /// </summary>
        public async Task<TagResult> DeleteTag(TagDescriptor tagDescriptor)
        {
            var scope = string.Format(ScopePrefix, "DeleteTag");

            if (tagDescriptor.FilePath == null)
            {
                throw new ArgumentNullException("FilePath");
            }

            if (string.IsNullOrEmpty(tagDescriptor.Id))
            {
                throw new ArgumentNullException("Id");
            }

            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, "Delete tag " + tagDescriptor.Id);
                }

                var tagResult = new TagResult { Success = true };

                var tagLocalPath = fileSystemHelper.LocalName(new ObjectDescriptor { Path = new DavPath(tagDescriptor.FilePath) });

                var tagsXmlDocument = await xmlDocumentHelper.GetLocalXmlContent(tagLocalPath);

                if (tagsXmlDocument != null)
                {
                    // The element is found by InternalName, while the cache entry is removed by Id
                    // below.
                    var tagElement = tagsXmlDocument.Descendants().FirstOrDefault(e => e.Name.LocalName == "metatag" && e.Attribute("tag")?.Value == tagDescriptor.InternalName);

                    var typeDefinition = tagElement?.Attribute("type")?.Value;

                    // Built-in types are never deleted; only named custom type definitions are
                    // candidates.
                    if (typeDefinition != null && !typeDefinition.StartsWith("builtin:"))
                    {
                        // The usage check reads the files on disk and skips elements whose tag
                        // attribute is the tag being deleted, so the tag's own reference does not
                        // keep its type alive.
                        if (!TypeDefinitionIsUsed(typeDefinition, tagDescriptor.InternalName))
                        {
                            // A definition in this document is removed in memory and saved with it
                            // below; one held in another file is written to that file at once.
                            await DeleteTypeDefenition(tagsXmlDocument, typeDefinition);

                            if (!tagResult.Success)
                            {
                                return tagResult;
                            }
                        }
                    }

                    // When no element matches, the document is still written back and the cache
                    // entry is still removed.
                    tagElement?.Remove();
                    xmlDocumentHelper.UpdateLocalDocument(tagsXmlDocument, tagLocalPath);
                    RemoveItemFromCache(tagDescriptor.Id, false);
                }

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope, null);
                }

                return tagResult;
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception ex)
            {
                HandleException(scope, ex);

                return new TagResult { Success = false };
            }
        }

        /// <summary>
        /// Looks for a typedef or picklist element with the given name in the tag's own document
        /// first, then falls back to the cached definition's file.
        /// </summary>
        private async Task DeleteTypeDefenition(XDocument tagsXmlDocument, string typeName)
        {
            var typedefElement = tagsXmlDocument.Descendants().FirstOrDefault(e => (e.Name.LocalName == "typedef" || e.Name.LocalName == "picklist") && e.Attribute("name")?.Value == typeName);

            // Only a definition absent from this document is looked up in the cache; its FilePath
            // says which other file holds it.
            if (typedefElement == null)
            {
                var definition = tagHelper.GetTagsCache().TypeDefinitions.FirstOrDefault(t => t.Name == typeName);
                if (definition != null)
                {
                    await DeleteTypeDefenitionFromAnotherFile(typeName, definition.FilePath);
                }
            }

            // Removing from the in-memory document saves nothing here; DeleteTag's later
            // UpdateLocalDocument saves it.
            typedefElement?.Remove();
        }

        /// <summary>
        /// Loads the other file, removes the first typedef or picklist with that name, and saves
        /// the file even if nothing matched.
        /// </summary>
        private async Task DeleteTypeDefenitionFromAnotherFile(string typeName, string typedefDocumentPath)
        {
            var typedefLocalPath = fileSystemHelper.LocalName(new ObjectDescriptor { Path = new DavPath(typedefDocumentPath) });

            var typeDefinitionXmlDocument = await xmlDocumentHelper.GetLocalXmlContent(typedefLocalPath);

            var typedef = typeDefinitionXmlDocument.Descendants().FirstOrDefault(e => (e.Name.LocalName == "typedef" || e.Name.LocalName == "picklist") && e.Attribute("name")?.Value == typeName);

            typedef?.Remove();

            xmlDocumentHelper.UpdateLocalDocument(typeDefinitionXmlDocument, typedefLocalPath);
        }

        /// <summary>
        /// Deletes a group element from its file and the cache, but refuses with a ServiceException
        /// while any file still names it as a parent group.
        /// </summary>
        public async Task<TagResult> DeleteTagGroup(TagDescriptor groupDescriptor)
        {
            var scope = string.Format(ScopePrefix, "DeleteTagGroup");

            if (groupDescriptor.FilePath == null)
            {
                throw new ArgumentNullException("FilePath");
            }

            if (string.IsNullOrEmpty(groupDescriptor.Id))
            {
                throw new ArgumentNullException("Id");
            }

            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, "Delete group " + groupDescriptor.Name);
                }

                var tagResult = new TagResult { Success = true };

                // The ServiceException is rethrown by the catch below, so the caller gets the
                // localized message instead of a failed result.
                if (GroupIsUsed(groupDescriptor.Name))
                {
                    throw new ServiceException(String.Format(ServicesTerms.Tag_Message_GroupCouldNotBeDeleted, groupDescriptor.Name), ServiceExceptionKind.Error);
                }

                var tagLocalPath = fileSystemHelper.LocalName(new ObjectDescriptor { Path = new DavPath(groupDescriptor.FilePath) });

                var tagsXmlDocument = await xmlDocumentHelper.GetLocalXmlContent(tagLocalPath);

                if (tagsXmlDocument != null)
                {
                    // The group element is matched by Name, while the cache entry is removed by
                    // Id.
                    var groupElement = tagsXmlDocument.Descendants().FirstOrDefault(e => e.Name.LocalName == "group" && e.Attribute("group")?.Value == groupDescriptor.Name);
                    groupElement?.Remove();
                    xmlDocumentHelper.UpdateLocalDocument(tagsXmlDocument, tagLocalPath);
                    RemoveItemFromCache(groupDescriptor.Id, true);
                }

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope, null);
                }

                return tagResult;
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception ex)
            {
                HandleException(scope, ex);

                return new TagResult { Success = false };
            }
        }

        /// <summary>
        /// True as soon as any readable XML file in the MetaTags folder has an element whose whole
        /// parentgroups value equals the name; corrupt files are skipped and never count as use.
        /// </summary>
        private bool GroupIsUsed(string groupName)
        {
            var documents = fileSystemHelper.ListFiles(fileSystemHelper.LocalName(ObjectDescriptors.MetaTags), "xml");

            foreach (var document in documents)
            {
                using (Stream fs = fileSystemHelper.LoadFile(document))
                {
                    try
                    {
                        var xmlDocument = XDocument.Load(fs);

                        // The comparison is exact equality with the full attribute value, not a
                        // search inside it.
                        if (xmlDocument.Descendants().Any(e => e.Attribute("parentgroups")?.Value.ToString() == groupName))
                        {
                            return true;
                        }
                    }
                    catch (XmlException)
                    {
                        // ignore corrupt xml file
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True when any readable MetaTags file has an element with this type attribute whose tag
        /// attribute differs from the tag being deleted.
        /// </summary>
        private bool TypeDefinitionIsUsed(string typeDefinitionName, string tagToDeleteName)
        {
            var documents = fileSystemHelper.ListFiles(fileSystemHelper.LocalName(ObjectDescriptors.MetaTags), "xml");

            foreach (var document in documents)
            {
                using (Stream fs = fileSystemHelper.LoadFile(document))
                {
                    try
                    {
                        var xmlDocument = XDocument.Load(fs);

                        // An element with the type attribute but no tag attribute also counts,
                        // since its null tag value never equals the name.
                        if (xmlDocument.Descendants().Any(e => e.Attribute("type")?.Value.ToString() == typeDefinitionName && e.Attribute("tag")?.Value != tagToDeleteName))
                        {
                            return true;
                        }
                    }
                    catch (XmlException)
                    {
                        // ignore corrupt xml file
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the admin tree from the cached tags and groups; returns null if a non-service
        /// exception is handled.
        /// </summary>
        public async Task<List<TagTreeItem>> List()
        {
            var scope = string.Format(ScopePrefix, "List");

            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, null);
                }

                var tagsTree = new List<TagTreeItem>();

                var tagsList = await LoadAllTagsAndGroups();

                // The root level is made of items whose parent group equals the empty string
                // exactly.
                AddGroup(string.Empty, tagsList, tagsTree);

                // Called after AddGroup has sorted the root, so the unclassified node, when
                // present, always ends up last.
                AddUnclassifiedTags(tagsList, tagsTree);

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope, null);
                }

                return await Task.FromResult(tagsTree);
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception e)
            {
                HandleException(scope, e);

                return null;
            }
        }

        /// <summary>
        /// Adds the tags under groupId, then each child group with its own subtree, and finally
        /// sorts this level by display name.
        /// </summary>
        private void AddGroup(string groupId, List<TagListItem> tagsList, List<TagTreeItem> tagsTree)
        {
            // Parent matching is exact string comparison, so an item whose group is null does not
            // match the empty root id.
            var tags = tagsList.Where(t => t.Group == groupId && !t.IsGroup).ToList();
            tagsTree.AddRange(tags.Select(t => new TagTreeItem { TagDescriptor = t.TagDescriptor, IsGroup = false, IsProtected = t.IsProtected }));

            var groups = tagsList.Where(g => g.Group == groupId && g.IsGroup).ToList();
            foreach (var group in groups)
            {
                var t = new TagTreeItem
                {
                    TagDescriptor = group.TagDescriptor,
                    IsProtected = group.IsProtected,
                    IsGroup = true,
                    Children = new List<TagTreeItem>()
                };

                // Children are found by the group's Name, which is the value that items store as
                // their parent group name.
                AddGroup(group.TagDescriptor.Name, tagsList, t.Children);

                tagsTree.Add(t);
            }

            // Tags and groups are sorted together, ignoring case, so a group can appear between
            // tags at the same level.
            tagsTree.Sort((a, b) => string.Compare(a.TagDescriptor.DisplayName, b.TagDescriptor.DisplayName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Collects tags that name a parent group not present among the groups, which AddGroup
        /// therefore never places.
        /// </summary>
        private void AddUnclassifiedTags(List<TagListItem> tagsList, List<TagTreeItem> tagsTree)
        {
            // not classified tags
            var tags = tagsList.Where(t => !t.IsGroup && !string.IsNullOrEmpty(t.Group) && !tagsList.Any(a => a.IsGroup && a.TagDescriptor.Name == t.Group)).ToList();
            // The extra node is added only when at least one such tag exists; it gets no
            // TagDescriptor besides the localized display name.
            if (tags.Any())
            {
                tagsTree.Add(new TagTreeItem
                {
                    TagDescriptor = new TagDescriptor { DisplayName = ServicesTerms.Tag_Message_NotShownInHierarchy },
                    IsGroup = true,
                    Children = tags.Select(t => new TagTreeItem { TagDescriptor = t.TagDescriptor, IsGroup = false, IsProtected = t.IsProtected }).OrderBy(t => t.TagDescriptor.DisplayName).ToList()
                });
            }
        }

        /// <summary>
        /// Returns the document names of all files in the Images folder, with no tracing or
        /// exception handling.
        /// </summary>
        public async Task<List<string>> Icons()
        {
            return await Task.FromResult(fileSystemHelper.ListFiles(fileSystemHelper.LocalName(ObjectDescriptors.Images)).Select(f => fileSystemHelper.DocumentName(f)).ToList());
        }

        /// <summary>
        /// Collects every group attribute value from all readable XML files in the MetaTags folder;
        /// duplicates are kept and a group without the attribute adds null.
        /// </summary>
        public async Task<List<string>> Groups()
        {
            var scope = string.Format(ScopePrefix, "Groups");

            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, null);
                }

                var groups = new List<string>();

                var files = fileSystemHelper.ListFiles(fileSystemHelper.LocalName(ObjectDescriptors.MetaTags), "xml");

                foreach (var file in files)
                {
                    using (Stream fs = fileSystemHelper.LoadFile(file))
                    {
                        try
                        {
                            var xmlDocument = XDocument.Load(fs);

                            // Each file's group names are added before sorting, so a corrupt file
                            // adds nothing and the earlier names stay.
                            xmlDocument.Descendants().Where(e => e.Name.LocalName == "group").ToList().ForEach(g => groups.Add(g.Attribute("group")?.Value));

                            // The list is sorted again after each file, so it is already sorted
                            // when it is returned.
                            groups.Sort();
                        }
                        catch (XmlException)
                        {
                            // ignore corrupt xml file
                        }
                    }
                }

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope, null);
                }

                return await Task.FromResult(groups);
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
        /// Does nothing when no cache is stored under "tagsCache"; otherwise removes the item and
        /// stores the cache again.
        /// </summary>
        private void RemoveItemFromCache(string id, bool isGroup)
        {
            var cache = cacheHelper.Get<TagsCache>("tagsCache");
            if (cache != null)
            {
                if (isGroup)
                {
                    cache.Groups.RemoveAll(t => t.Descriptor.Id == id);
                }
                else
                {
                    var tag = cache.Tags.FirstOrDefault(t => t.Descriptor.Id == id);
                    if (tag != null)
                    {
                        // The type definition is shared state: it is kept while any other cached
                        // tag still has the same type name.
                        if (!string.IsNullOrEmpty(tag.TypeDefinition.Name) && !cache.Tags.Any(t => t != tag && t.TypeDefinition?.Name == tag.TypeDefinition.Name))
                        {
                            // The tag's named type definition leaves the cache together with the
                            // tag when no other cached tag uses it.
                            cache.TypeDefinitions.RemoveAll(t => t.Name == tag.TypeDefinition.Name);
                        }

                        cache.Tags.Remove(tag);
                    }
                }

                // The changed cache is put back under the same key so later readers see the
                // removal.
                cacheHelper.Put("tagsCache", cache);
            }
        }

        /// <summary>
        /// Replaces the cached group with the same Id, or adds it if none existed.
        /// </summary>
        private void UpdateCacheGroups(TagGroup group)
        {
            var cache = cacheHelper.Get<TagsCache>("tagsCache");
            if (cache != null)
            {
                cache.Groups.RemoveAll(t => t.Descriptor.Id == group.Descriptor.Id);
                cache.Groups.Add(group);

                cacheHelper.Put("tagsCache", cache);
            }
        }

        /// <summary>
        /// Replaces the cached tag with the same Id and refreshes its type definition entry.
        /// </summary>
        private void UpdateCacheTags(Tag tag)
        {
            var cache = cacheHelper.Get<TagsCache>("tagsCache");
            if (cache != null)
            {
                // The old definition with this name is always removed, and the new one is added
                // back only when it has constraints or is a picklist.
                cache.TypeDefinitions.RemoveAll(t => t.Name == tag.TypeDefinition.Name);
                if (tag.TypeDefinition.Constraints != null || tag.TypeDefinition.IsPicklist)
                {
                    cache.TypeDefinitions.Add(tag.TypeDefinitionModel);
                }

                // Remove then add keeps one cached tag per Id, so saving the same tag twice does
                // not create duplicates.
                cache.Tags.RemoveAll(t => t.Descriptor.Id == tag.Descriptor.Id);
                cache.Tags.Add(tag);

                cacheHelper.Put("tagsCache", cache);
            }
        }
    }
}

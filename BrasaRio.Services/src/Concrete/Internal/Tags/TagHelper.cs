/*
 * Builds and caches one in-memory repository of tag groups, type definitions and metatags read
 * from the local XML files of the meta-tags folder. GetTagsCache is the entry point. On a cache
 * miss it parses each listed xml file through TagReader, pushes false viewable and editable flags
 * down the group tree and onto tags, and stores the result under TagsCacheKey. The All* accessors
 * read from that object, and CleanTagRepository drops it so the next access rebuilds from disk.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Models.Administration.Tags;
using System.Xml.Linq;
using System.Xml;

namespace BrasaRio.Services.Concrete.Internal.Tags
{   
    public class TagHelper
    {
        /// <summary>
        /// GetTagsCache and CleanTagRepository must use this same key.
        /// </summary>
        internal const string TagsCacheKey = "tagsCache";

        private readonly ICacheHelper cacheHelper;
        private readonly IFileSystemHelper fileSystemHelper;
        private readonly TagReader tagReader;

        public TagHelper(ICacheHelper cacheHelper, IFileSystemHelper fileSystemHelper, TagReader tagReader)
        {
            this.cacheHelper = cacheHelper;
            this.fileSystemHelper = fileSystemHelper;
            this.tagReader = tagReader;
        }

        internal async Task<List<TagGroup>> AllGroups()
        {
            return await Task.FromResult(GetTagsCache().Groups);
        }

        internal async Task<List<Tag>> AllTags()
        {
            return await Task.FromResult(GetTagsCache().Tags);
        }

        internal async Task<List<TypeDefinition>> AllTypeDefinitions()
        {
            return await Task.FromResult(GetTagsCache().TypeDefinitions);
        }

        internal void CleanTagRepository()
        {
            // Reading, rebuilding and removing all lock this same instance, so a removal cannot
            // interleave with a rebuild.
            lock (cacheHelper)
            { 
                if (cacheHelper.Get<TagsCache>(TagsCacheKey) != null)
                    cacheHelper.Remove(TagsCacheKey);
            }
        }

        internal TagsCache GetTagsCache()
        {
            // The lock makes the check, the rebuild and the Put one step, so concurrent callers do
            // not each parse the files.
            lock (cacheHelper)
            {
                var cachedTags = cacheHelper.Get<TagsCache>(TagsCacheKey);
                if (cachedTags != null)
                    return cachedTags;
            
                // A folder with no readable files still yields a cache of empty lists, not nulls.
                var tagsCache = new TagsCache { Groups = new List<TagGroup>(), TypeDefinitions = new List<TypeDefinition>(), Tags = new List<Tag>() };
            
                var localTagFiles = fileSystemHelper.ListFiles(fileSystemHelper.LocalName(ObjectDescriptors.MetaTags), "xml");
                foreach (var file in localTagFiles)
                {
                    using (var content = fileSystemHelper.LoadFile(file))
                    {
                        try
                        {
                            ReadTagFileToRepository(tagsCache, XDocument.Load(content), fileSystemHelper.ServerName(file));
                        }
                        catch (XmlException)
                        {
                            // A file that fails to parse is skipped, and Load throws before
                            // anything from it is added.
                            continue;
                        }
                    }
                }
            
                // Runs only after every file is read, since children and tags are matched to
                // groups across the whole cache.
                SetDefaultValues(tagsCache);            

                cacheHelper.Put(TagsCacheKey, tagsCache);

                return tagsCache;
            }
        }

        private void SetDefaultValues(TagsCache tagsCache)
        {
            SetDefaultValuesForGroups(tagsCache);
            SetDefaultValuesForTags(tagsCache);
        }

        private void SetDefaultValuesForGroups(TagsCache tagsCache)
        {
            // Only groups whose parent name is the empty string count as roots for propagation.
            foreach (var group in tagsCache.Groups.Where(g => g.ParentGroupName == string.Empty).ToList())
            {
                ProcessDefaultsForChildren(group, tagsCache.Groups);
            }
        }

        private void ProcessDefaultsForChildren(TagGroup parentGroup, List<TagGroup> groups)
        {
            // Children inherit restrictions only. A false flag on the parent forces false on the
            // child, while a true one leaves the child's own value. Recursing after each update
            // carries a root's false flag to every descendant.
            foreach (var childGroup in groups.Where(g => g.ParentGroupName == parentGroup.Descriptor.Id).ToList())
            {
                if (!parentGroup.IsViewable || !parentGroup.IsEditable)
                {
                    var parentGroupIsViewable = parentGroup.IsViewable;
                    var parentGroupIsEditable = parentGroup.IsEditable;

                    if (!parentGroupIsViewable)
                        childGroup.IsViewable = false;

                    if (!parentGroupIsEditable)
                        childGroup.IsEditable = false;
                }

                ProcessDefaultsForChildren(childGroup, groups);
            }
        }

        private void SetDefaultValuesForTags(TagsCache tagsCache)
        {
            foreach (var group in tagsCache.Groups)
            {
                // Relies on group flags already propagated. For example, a root with IsEditable
                // false makes its child and grandchild false, so a tag under the grandchild also
                // becomes non-editable.
                foreach (var tag in tagsCache.Tags.Where(t => t.ParentGroupName == group.Descriptor.Id).ToList())
                {
                    if (!group.IsViewable || !group.IsEditable)
                    {
                        var parentIsViewable = group.IsViewable;
                        var parentIsEditable = group.IsEditable;

                        if (!parentIsViewable)
                            tag.IsViewable = false;

                        if (!parentIsEditable)
                            tag.IsEditable = false;
                    }
                }
            }
        }

        private void SetDefaultsForUnclassifiedTags(TagsCache tagsCache)
        {
            var groupIds = tagsCache.Groups.Select(g => g.Descriptor.Id).ToList();

            var unclassifiedTags = tagsCache.Tags.Where(t => t.ParentGroupName == null || (t.ParentGroupName != string.Empty && !groupIds.Contains(t.ParentGroupName))).ToList();
            unclassifiedTags.ForEach(ut => ut.ParentGroupName = null);
        }

        private void ReadTagFileToRepository(TagsCache tagsCache, XDocument document, string filePath)
        {
            // Elements are matched by local name at any depth. Groups come first and metatags
            // last, so when ReadMetatag gets the cache it already holds the groups and type
            // definitions from this file and earlier files.
            foreach (var e in document.Descendants().Where(e => e.Name.LocalName == "group").ToList())
            {
                var group = tagReader.ReadTagGroup(e, tagsCache);
                group.TagDescriptor.FilePath = filePath;
                tagsCache.Groups.Add(group);
            }

            foreach (var e in document.Descendants().Where(e => e.Name.LocalName == "typedef" || e.Name.LocalName == "picklist").ToList())
            {
                var typeDefinition = tagReader.ReadTypeDefinition(e);
                typeDefinition.FilePath = filePath;
                tagsCache.TypeDefinitions.Add(typeDefinition);
            }

            foreach (var e in document.Descendants().Where(e => e.Name.LocalName == "metatag").ToList())
            {
                var tag = tagReader.ReadMetatag(e, tagsCache);
                tag.TagDescriptor.FilePath = filePath;
                tagsCache.Tags.Add(tag);
            }
        }
    }

    internal class TagListItem
    {
        public TagDescriptor TagDescriptor { get; set; }
        public bool IsGroup { get; set; }
        public bool IsProtected { get; set; }
        public string Group { get; set; }
    }
}

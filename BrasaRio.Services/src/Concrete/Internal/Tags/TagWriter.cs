/*
 * Writes tag groups and tags into XDocuments held in memory, editing other tag files through local
 * copies when needed. WriteTagGroup finds or creates the group element and rewrites the
 * "parentgroups" attribute of the group's children, including children in other files. It then
 * sets the group's attributes and restrictions. WriteTag rebuilds a "metatag" element and any
 * "typedef" or "picklist" element it needs, and removes the old ones first. SaveRestrictions
 * compares against defaults from tagReader, so inherited values are not written out. Only
 * cross-file edits and a separate typedef document are written back here, through
 * UpdateLocalDocument; the main tags document is left to the caller.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Administration.Tags;
using BrasaRio.Services.Models.Tags;

namespace BrasaRio.Services.Concrete.Internal.Tags
{
    public class TagWriter
    {
        /// <summary>
        /// Supplies both the inherited default restrictions and the restrictions read back from an
        /// element, which SaveRestrictions compares.
        /// </summary>
        private readonly TagReader tagReader;
        /// <summary>
        /// Checks whether a file can be edited, loads local XML copies and writes them back.
        /// </summary>
        private readonly XmlDocumentHelper xmlDocumentHelper;
        private readonly IFileSystemHelper fileSystemHelper;

        public TagWriter(TagReader tagReader, XmlDocumentHelper xmlDocumentHelper, IFileSystemHelper fileSystemHelper)
        {
            this.tagReader = tagReader;
            this.xmlDocumentHelper = xmlDocumentHelper;
            this.fileSystemHelper = fileSystemHelper;
        }

        /// <summary>
        /// A null groupElement means the group is new: a "group" element is created under the first
        /// MetaTagDefinition element, or under the document's root when there is none, in that
        /// element's namespace.
        /// </summary>
        internal async Task<bool> WriteTagGroup(TagGroup group, XElement groupElement, XDocument tagsXmlDocument, TagsCache tagsCache)
        {
            // Passed on to SaveRestrictions, so a new element is compared against an empty
            // Restrictions instead of being read back.
            bool addNew = false;
            
            if (groupElement == null)
            {
                addNew = true;

                // The lookup matches on local name, so any namespace is accepted. With no root and
                // no MetaTagDefinition, the parent is null and the new element stays detached.
                XElement parentElement = tagsXmlDocument.Descendants().FirstOrDefault(e => e.Name.LocalName == "MetaTagDefinition") ?? tagsXmlDocument.Root;
                XNamespace ns = parentElement?.Name.Namespace ?? XNamespace.None;
                
                groupElement =
                    new XElement(ns + "group");

                parentElement?.Add(groupElement);
            }

            // This is set before the children are updated. If that update returns false, the
            // element keeps this value and, when new, stays added to the document.
            groupElement.SetAttributeValue("group", group.Descriptor.InternalName);

            // Children are found by the name stored in tagsCache, so this must run before the
            // cache is refreshed. The cross-file step returns false when a file cannot be edited,
            // and then the group is not written either.
            if (!string.IsNullOrEmpty(group.Descriptor.InternalName))
            {
                if (!await UpdateParentGroupName(group, group.Descriptor.InternalName, tagsXmlDocument, tagsCache))
                    return false;
            }

            groupElement.SetAttributeValue("displayname", group.Descriptor.DisplayName);
            // An empty string keeps a "parentgroups" attribute in place even for a top-level
            // group. Passing null would remove the attribute.
            groupElement.SetAttributeValue("parentgroups", group.ParentGroupName ?? string.Empty);
            // A null sequence leaves any existing "sequence" attribute as it was.
            if (group.Sequence != null)
            {
                groupElement.SetAttributeValue("sequence", group.Sequence);
            }

            // Runs last, so the element handed to tagReader already carries the new name and
            // parent attributes.
            SaveRestrictions(group, groupElement, tagsCache, addNew);
            return true;
        }

        /// <summary>
        /// Collects every cached group and tag whose ParentGroupName equals the current group's
        /// internal name. Children in the same file are edited in xmlDocument. Children in other
        /// files are edited file by file in their local copies. Returns false at the first file
        /// that cannot be edited, and returns true otherwise, including when there are no children.
        /// </summary>
        private async Task<bool> UpdateParentGroupName(TagBase currentGroup, string newName, XDocument xmlDocument, TagsCache tagsCache)
        {
            var children = new System.Collections.Generic.List<TagBase>();
            // Both child groups and child tags are needed, because both kinds carry a
            // "parentgroups" attribute.
            children.AddRange(tagsCache.Groups.Where(t => t.ParentGroupName == currentGroup.TagDescriptor.InternalName));
            children.AddRange(tagsCache.Tags.Where(t => t.ParentGroupName == currentGroup.TagDescriptor.InternalName));
            if (children.Any())
            {
                var sameFileChildren = children
                    .Where(c => c.TagDescriptor.FilePath == currentGroup.TagDescriptor.FilePath).ToList();

                foreach (var sameFileChild in sameFileChildren)
                {
                    // Groups are stored as "group" elements keyed by their "group" attribute, and
                    // tags as "metatag" elements keyed by "tag". A child group named "Media" is
                    // therefore found as a group element with group="Media".
                    string elementName = sameFileChild is TagGroup ? "group" : "metatag";
                    string attributeName = sameFileChild is TagGroup ? "group" : "tag";

                    var allElements = xmlDocument.Descendants();
                    // Only the first match is changed, and a child with no element in the document
                    // is skipped silently.
                    var childElement = allElements
                        .FirstOrDefault(e =>
                            e.Name.LocalName == elementName && 
                            e.Attribute(attributeName)?.Value == sameFileChild.TagDescriptor.InternalName);
                    childElement?.SetAttributeValue("parentgroups", newName);
                }

                // A larger total than the same-file count means at least one child lives in
                // another file.
                if (children.Count > sameFileChildren.Count)
                {
                    var childrenInOtherFiles = children
                        .Where(i => i.TagDescriptor.FilePath != currentGroup.TagDescriptor.FilePath).ToList();
                    // Distinct makes each file load and save once. For example, children in a.xml,
                    // a.xml and b.xml give two files.
                    var otherFiles = childrenInOtherFiles.Select(i => i.TagDescriptor.FilePath).Distinct().ToList();

                    foreach (string file in otherFiles)
                    {
                        string path = $"/BrasaRioConfig/MetaTags/{file}";
                        // Files handled before a non-editable one have already been written back
                        // when false is returned.
                        if (!await xmlDocumentHelper.CanEditFile(path))
                        {
                            return false;
                        }
                        // Maps the config path, for example "/BrasaRioConfig/MetaTags/x.xml", to
                        // its local copy.
                        string localPath = fileSystemHelper.LocalName(new ObjectDescriptor { Path = new WebDavClient.Models.DavPath(path) });

                        // Reads the local copy at localPath, which is also where it is written
                        // back at the end of the loop.
                        var fileContent = await xmlDocumentHelper.GetLocalXmlContent(localPath);

                        var childFileItems = childrenInOtherFiles.Where(i => i.TagDescriptor.FilePath == file).ToList();
                        foreach (var tagListItem in childFileItems)
                        {
                            string elementName = tagListItem is TagGroup ? "group" : "metatag";
                            string attributeName = tagListItem is TagGroup ? "group" : "tag";

                            var childElement = fileContent.Descendants()
                                .FirstOrDefault(e =>
                                    e.Name.LocalName == elementName &&
                                    e.Attribute(attributeName)?.Value == tagListItem.TagDescriptor.InternalName);
                            childElement?.SetAttributeValue("parentgroups", newName);
                        }

                        // Saved once per file, after all of that file's children are edited.
                        xmlDocumentHelper.UpdateLocalDocument(fileContent, localPath);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// An attribute is written only when the value changed from what the element holds and also
        /// differs from the inherited default. A value set back to the default removes the
        /// attribute, so the default is inherited again.
        /// </summary>
        private void SaveRestrictions(TagBase tagItem, XElement itemElement, TagsCache tagsCache, bool addNew)
        {
            // For example, if the element holds viewable="false", the tag now says true and the
            // default is true, then the attribute is removed. If the element has no value, the tag
            // says false and the default is true, then "false" is written.
            var defaultRestrictions = tagReader.DefaultRestrictionsForTagItem(itemElement, tagsCache);
            // A new element has no attributes to read, so an empty Restrictions stands in for its
            // current state.
            var tagCurrentRestrictions = addNew ? new Restrictions() : tagReader.LoadRestrictionsFromXmlElement(itemElement);

            if (tagCurrentRestrictions.IsViewable != tagItem.Restrictions.IsViewable)
            {
                if (tagItem.Restrictions.IsViewable != defaultRestrictions.IsViewable)
                {
                    // A null value that differs from the default also removes the attribute,
                    // because SetAttributeValue drops null values. Non-null values are written as
                    // "true" or "false".
                    itemElement.SetAttributeValue("viewable", tagItem.Restrictions.IsViewable?.ToString().ToLower());
                }
                else
                {
                    itemElement.SetAttributeValue("viewable", null);
                }
            }

            if (tagCurrentRestrictions.IsEditable != tagItem.Restrictions.IsEditable)
            {
                if (defaultRestrictions.IsEditable != tagItem.Restrictions.IsEditable)
                {
                    itemElement.SetAttributeValue("editable", tagItem.Restrictions.IsEditable?.ToString().ToLower());
                }
                else
                {
                    itemElement.SetAttributeValue("editable", null);
                }
            }

            if (tagCurrentRestrictions.IsQueryable != tagItem.Restrictions.IsQueryable)
            {
                if (defaultRestrictions.IsQueryable != tagItem.Restrictions.IsQueryable)
                {
                    itemElement.SetAttributeValue("queryable", tagItem.Restrictions.IsQueryable?.ToString().ToLower());
                }
                else
                {
                    itemElement.SetAttributeValue("queryable", null);
                }
            }

            if (tagCurrentRestrictions.CanUseAsColumn != tagItem.Restrictions.CanUseAsColumn)
            {
                if (defaultRestrictions.CanUseAsColumn != tagItem.Restrictions.CanUseAsColumn)
                {
                    itemElement.SetAttributeValue("displaycolumn", tagItem.Restrictions.CanUseAsColumn?.ToString().ToLower());
                }
                else
                {
                    itemElement.SetAttributeValue("displaycolumn", null);
                }
            }

            if (tagCurrentRestrictions.CanUseForFolder != tagItem.Restrictions.CanUseForFolder)
            {
                if (defaultRestrictions.CanUseForFolder != tagItem.Restrictions.CanUseForFolder)
                {
                    itemElement.SetAttributeValue("foldermetatag", tagItem.Restrictions.CanUseForFolder?.ToString().ToLower());
                }
                else
                {
                    itemElement.SetAttributeValue("foldermetatag", null);
                }
            }

            // Unlike the flags above, this setting is not compared with a default and is never
            // removed. Allowed repeats are written as "-1" and a single occurrence as "1".
            if (tagCurrentRestrictions.MultipleOccurrenceAllowed != tagItem.Restrictions.MultipleOccurrenceAllowed)
            {
                itemElement.SetAttributeValue("occurrence", tagItem.Restrictions.MultipleOccurrenceAllowed ? "-1" : "1");
            }
        }

        /// <summary>
        /// Replaces the tag wholesale rather than editing it. The old "metatag" element and its
        /// named type definition are removed. Then a freshly built element, and any type definition
        /// it needs, are appended to the document root.
        /// </summary>
        internal async Task WriteTag(Tag tag, XDocument tagsXmlDocument, TagsCache tagsCache, string typedefLocalPath)
        {
            XNamespace ns = tagsXmlDocument.Root?.Name.Namespace;

            // Built from the tag in memory before the old element is looked up, so nothing is
            // carried over from the old element apart from its type name.
            XElement newTagElement = FormTagToSave(tag, ns, tagsCache);

            var currentTagElement =
                    tagsXmlDocument.Descendants().FirstOrDefault(e =>
                        e.Name.LocalName == "metatag" && e.Attribute("tag")?.Value == tag.Descriptor.InternalName);

            // The tag's own type name wins. Otherwise the old element's "type" attribute names the
            // definition to remove.
            string currentTypeDefinition = tag.TypeDefinition.Name ?? currentTagElement?.Attribute("type")?.Value;

            // The replacement is appended at the end of the root, so the tag moves to the end of
            // the document rather than keeping its place.
            currentTagElement?.Remove();

            XDocument typedefDocument = null;
            XElement typeDefinitionElement = null;

            // Built-in types such as "builtin:string" have no definition element to remove. The
            // definition is searched in the typedef file when a path is given, and otherwise in
            // the tags document itself.
            if (!string.IsNullOrEmpty(currentTypeDefinition) && !currentTypeDefinition.StartsWith("builtin:"))
            {
                typedefDocument = string.IsNullOrEmpty(typedefLocalPath)
                    ? tagsXmlDocument
                    : await xmlDocumentHelper.GetLocalXmlContent(typedefLocalPath);

                // Both element names are searched, so a picklist that becomes a plain typedef, or
                // the other way round, still has its old definition removed.
                typedefDocument.Descendants()
                    .FirstOrDefault(e => (e.Name.LocalName == "typedef" || e.Name.LocalName == "picklist") &&
                                         e.Attribute("name")?.Value == currentTypeDefinition)?.Remove();
            }

            // An unnamed type takes the tag's internal name, so a tag named "Priority" gets a
            // definition named "Priority".
            if (string.IsNullOrEmpty(tag.TypeDefinition.Name))
            {
                tag.TypeDefinitionModel.Name = tag.Descriptor.InternalName;
            }
            // Only picklists and constrained types get a separate definition that the tag
            // references by name. Other types keep the "builtin:" type written in FormTagToSave.
            if (tag.TypeDefinition.IsPicklist || tag.TypeDefinition.Constraints != null)
            {
                typeDefinitionElement = FormTypeDefinitionElement(tag.TypeDefinitionModel, ns);

                newTagElement.SetAttributeValue("type", tag.TypeDefinition.Name);
            }
            tagsXmlDocument.Root?.Add(newTagElement);

            if (typeDefinitionElement != null)
            {
                // typedefDocument is only loaded when an old non-built-in type existed. Otherwise,
                // for example for a built-in tag that gains a picklist, the definition goes into
                // the tags document.
                if (typedefDocument != null)
                {
                    typedefDocument.Root?.Add(typeDefinitionElement);
                }
                else
                {
                    tagsXmlDocument.Root?.Add(typeDefinitionElement);
                }
            }
            
            // The typedef file is written back only when it is a separate document. The tags
            // document is saved elsewhere.
            if (typedefDocument != null && !string.IsNullOrEmpty(typedefLocalPath))
            {
                xmlDocumentHelper.UpdateLocalDocument(typedefDocument, typedefLocalPath);
            }
        }

        /// <summary>
        /// Creates a detached "metatag" element in the given namespace, holding the tag's name,
        /// display name, parent, built-in type, line count, tooltip, sequence and restrictions.
        /// </summary>
        private XElement FormTagToSave(Tag tag, XNamespace ns, TagsCache tagsCache)
        {
            var tagElement =
                new XElement(ns + "metatag");

            tagElement.SetAttributeValue("tag", tag.Descriptor.InternalName);

            tagElement.SetAttributeValue("displayname", tag.Descriptor.DisplayName);
            tagElement.SetAttributeValue("parentgroups", tag.ParentGroupName ?? string.Empty);

            if (!tag.TypeDefinition.IsPicklist && tag.TypeDefinition.Constraints == null)
            {
                // The enum name is lowercased, so a String type is written as "builtin:string".
                tagElement.SetAttributeValue("type", "builtin:" + tag.TypeDefinition.Type.ToString().ToLower());
            }

            if (tag.TypeDefinition.IsMultiline)
            {
                // "-1" marks a multiline tag. Single-line tags carry no "numberoflines" attribute.
                tagElement.SetAttributeValue("numberoflines", "-1");
            }

            if (!string.IsNullOrEmpty(tag.Tooltip))
            {
                tagElement.SetAttributeValue("tooltip", tag.Tooltip);
            }

            if (tag.Sequence != null)
            {
                tagElement.SetAttributeValue("sequence", tag.Sequence);
            }

            // With addNew true, every restriction that differs from its default is written. The
            // element is still detached when tagReader computes the defaults.
            SaveRestrictions(tag, tagElement, tagsCache, true);

            return tagElement;
        }

        /// <summary>
        /// Builds a "picklist" or "typedef" element named after the type. Its single child element
        /// is named after the lowercased type, for example "integer", and holds the constraint
        /// attributes.
        /// </summary>
        private XElement FormTypeDefinitionElement(TypeDefinition typeDefinition, XNamespace ns)
        {
            string definitionType = typeDefinition.IsPicklist ? "picklist" : "typedef";
            var typeDefinitionElement = new XElement(ns + definitionType);

            typeDefinitionElement.SetAttributeValue("name", typeDefinition.Name);

            // The empty string content makes the child serialize with an end tag,
            // <integer></integer>, instead of as a self-closing element.
            var typeElement = new XElement(ns + typeDefinition.Type.ToString().ToLower(), string.Empty);

            SaveConstraints(typeDefinition, typeElement);

            typeDefinitionElement.Add(typeElement);

            if (typeDefinition.IsPicklist)
            {
                SavePicklistValues(typeDefinition, typeDefinitionElement, ns);
            }

            return typeDefinitionElement;
        }

        private void SaveConstraints(TypeDefinition typeDefinition, XElement typeElement)
        {
            if (typeDefinition.Constraints != null)
            {
                // Each constraint kind is checked independently. Only bounds and settings that
                // have values become attributes.
                if (typeDefinition.Constraints is IntegerConstraints integerConstraints)
                {
                    if (integerConstraints.MinValue.HasValue)
                    {
                        typeElement.SetAttributeValue("min", integerConstraints.MinValue.Value);
                    }

                    if (integerConstraints.MaxValue.HasValue)
                    {
                        typeElement.SetAttributeValue("max", integerConstraints.MaxValue.Value);
                    }
                }

                if (typeDefinition.Constraints is StringConstraints stringConstraints)
                {
                    if (!string.IsNullOrEmpty(stringConstraints.Regex))
                    {
                        typeElement.SetAttributeValue("regex", stringConstraints.Regex);
                    }
                }

                if (typeDefinition.Constraints is DecimalConstraints decimalConstraints)
                {
                    if (decimalConstraints.MinValue.HasValue)
                    {
                        typeElement.SetAttributeValue("min", decimalConstraints.MinValue.Value);
                    }

                    if (decimalConstraints.MaxValue.HasValue)
                    {
                        typeElement.SetAttributeValue("max", decimalConstraints.MaxValue.Value);
                    }

                    if (decimalConstraints.Resolution.HasValue)
                    {
                        // Resolution is stored as a count of decimal places but written as a step
                        // size. A resolution of 2 becomes 10^-2 = 0.01, and a resolution of 0
                        // becomes 1.
                        double resolution = Math.Pow(10, -1 * decimalConstraints.Resolution.Value);
                        typeElement.SetAttributeValue("resolution", resolution);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the optional default and then one "value" element per picklist entry, in list
        /// order, with the entry as its text.
        /// </summary>
        private void SavePicklistValues(TypeDefinition typeDefinition, XElement picklistElement, XNamespace ns)
        {
            if (typeDefinition.DefaultValue != null)
            {
                picklistElement.SetAttributeValue("default", typeDefinition.DefaultValue);
            }

            if (typeDefinition.Values != null)
            {
                foreach (PickListValue pickValue in typeDefinition.Values)
                {
                    var valueElement =
                        new XElement(ns + "value", pickValue.Value);

                    if (!pickValue.Allow)
                    {
                        // Only disallowed values are marked, so a "value" element with no "allow"
                        // attribute means the value is allowed.
                        valueElement.SetAttributeValue("allow", "false");
                    }

                    if (!string.IsNullOrEmpty(pickValue.Icon))
                    {
                        valueElement.SetAttributeValue("icon", pickValue.Icon);
                    }

                    picklistElement.Add(valueElement);
                }
            }
        }

    }
}

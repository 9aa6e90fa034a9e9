/*
 * Converts server property values into typed tag values. GetTagValue takes the id from the
 * property, or from the tag when there is no property. It sends a few well-known ids to dedicated
 * parsers that read XElement sequences into a permission level, a resource type name or lists of
 * tag descriptors. Every other id is converted by the tag's declared type, falling back to the
 * type's default value when the property does not parse; without a tag, the raw value becomes a
 * string. Input that is not an XElement sequence yields NoAccess, null or an empty list instead of
 * an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Models.Administration.Tags;
using BrasaRio.Services.Models.Permissions;
using BrasaRio.Services.Models.Tags;
using BrasaRio.WebDavClient.Concrete.Converters;
using BrasaRio.WebDavClient.Models;

namespace BrasaRio.Services.Concrete.Internal.Tags
{
    public class TagValueConverter
    {
        /// <summary>
        /// Used only for Date values in GetValue.
        /// </summary>
        private readonly DateConverter dateConverter;

        public TagValueConverter(DateConverter dateConverter)
        {
            this.dateConverter = dateConverter;
        }

        /// <summary>
        /// The property's id wins over the tag's. A non-null tag must have a TypeDefinition,
        /// because it is dereferenced here. With both arguments null, the result has a null Id and
        /// a null Value.
        /// </summary>
        internal TagValue GetTagValue(Tag tag, PropertyFound property)
        {
            var id = property?.Id ?? tag?.TagDescriptor.Id;
            var tagValue = new TagValue {Id = id};

            switch (id)
            {
                case TagIds.CurrentUserPrivilegeSet: tagValue.Value = GetPermissions(property?.Value); break;
                case TagIds.ResourceType: tagValue.Value = GetResourceType(property?.Value); break;
                case TagIds.ViewColumns: tagValue.Value = GetColumnList(property?.Value); break;
                case TagIds.FileMetatags: tagValue.Value = GetFileMetatags(property?.Value); break;
                case TagIds.FolderMetatagsOrder: tagValue.Value = GetFolderMetatagsOrder(property?.Value); break;
                default: tagValue.Value = tag != null ? GetValue(tag.TypeDefinition.Type, property?.Value, tag.TypeDefinition.DefaultValue) : property?.Value?.ToString(); break;
            }

            return tagValue;
        }

        internal object GetValue(TagType type, object propertyValue, object defaultValue)
        {
            object convertedTagValue = null;

            switch (type)
            {
                // A value the DateConverter cannot convert is returned unchanged, not replaced by
                // the default.
                case TagType.Date:
                    convertedTagValue = dateConverter.TryToDateTime(propertyValue, out var parsedValue) ? parsedValue : propertyValue;
                    break;

                case TagType.Integer:
                // File sizes beyond int range are read as long.
                case TagType.FileSize:
                    // Tries int first, and only FileSize retries as long. So "5000000000" becomes
                    // a long for FileSize but falls to the default for Integer. The default is
                    // parsed only as int, and one that does not parse leaves null.
                    if (int.TryParse(propertyValue?.ToString(), out var parsedInt))
                    {
                        convertedTagValue = parsedInt;
                    }
                    else if (type == TagType.FileSize && long.TryParse(propertyValue?.ToString(), out var parsedLong))
                    {
                        convertedTagValue = parsedLong;
                    }
                    else if(int.TryParse(defaultValue?.ToString(), out var parsedDefaultInt))
                    {
                        convertedTagValue = parsedDefaultInt;
                    }
                    break;

                case TagType.Decimal:
                    // Parsed with the current culture's number format, unlike the
                    // invariant-culture constraint parsing in TagReader.
                    if (decimal.TryParse(propertyValue?.ToString(), out var parsedDecimal))
                    {
                        convertedTagValue = parsedDecimal;
                    }
                    else if (decimal.TryParse(defaultValue?.ToString(), out var parsedDefaultDecimal))
                    {
                        convertedTagValue = parsedDefaultDecimal;
                    }
                    break;

                default:
                    // String and all remaining types become text, preferring the property value;
                    // the result is null only when both values are null.
                    convertedTagValue = propertyValue?.ToString() ?? defaultValue?.ToString();
                    break;
            }

            return convertedTagValue;
        }

        /// <summary>
        /// Picks the strongest privilege among elements whose parent is named privilege, checking
        /// from admin down to read. For example, read plus write gives ReadWrite. With no matching
        /// element, the result stays NoAccess.
        /// </summary>
        internal Permission GetPermissions(object propertyValue)
        {
            var permission = Permission.NoAccess;

            if (propertyValue is IEnumerable<XElement> variantArrayElements)
            {
                var descendants = variantArrayElements.Descendants().Where(e => e.Parent?.Name.LocalName == "privilege").ToList();
                if (descendants.Any(e => e.Name.LocalName == "admin"))
                {
                    permission = Permission.Admin;
                }
                else if (descendants.Any(e => e.Name.LocalName == "delete"))
                {
                    permission = Permission.ReadWriteDelete;
                }
                else if (descendants.Any(e => e.Name.LocalName == "write"))
                {
                    permission = Permission.ReadWrite;
                }
                else if (descendants.Any(e => e.Name.LocalName == "read"))
                {
                    permission = Permission.ReadOnly;
                }
            }

            return permission;
        }

        /// <summary>
        /// Gathers metatag elements at any depth under every element, in order, and skips those
        /// without a name attribute. Mandatory counts as required only when it is exactly "1" or
        /// "yes".
        /// </summary>
        internal List<FileMetatag> GetFileMetatags(object propertyValue)
        {
            var fileMetatags = new List<FileMetatag>();

            if (propertyValue is IEnumerable<XElement> variantArrayElements)
            {
                var descendants = variantArrayElements.ToList();
                if (descendants.Any())
                {
                    descendants.ForEach(d => d.Descendants().Where(e => e.Name.LocalName == "metatag").ToList().ForEach(m =>
                    {
                        var tagName = m.Attribute("name")?.Value;
                        if (tagName != null)
                            fileMetatags.Add(new FileMetatag(new TagDescriptor{Id = tagName})
                                             {
                                                 IsRequired = m.Attribute("mandatory")?.Value == "1" || m.Attribute("mandatory")?.Value == "yes"
                                             });
                    }));
                }
            }

            return fileMetatags;
        }

        /// <summary>
        /// Unlike GetColumnList, only top-level elements named property are read, so nested
        /// property elements are ignored.
        /// </summary>
        internal List<TagDescriptor> GetFolderMetatagsOrder(object propertyValue)
        {
            var tagList = new List<TagDescriptor>();

            if (propertyValue is IEnumerable<XElement> variantArrayElements)
            {
                tagList.AddRange(GetDescriptorsFromPropertyElements(variantArrayElements.Where(e => e.Name.LocalName == "property").ToList()));
            }

            return tagList;
        }

        /// <summary>
        /// Only property descendants of the first element are read; later elements in the sequence
        /// are ignored.
        /// </summary>
        internal List<ITagDescriptor> GetColumnList(object propertyValue)
        {
            var returnTagList = new List<ITagDescriptor>();
            if (propertyValue is IEnumerable<XElement> variantArrayElements)
            {
                var descendants = variantArrayElements.ToList();
                if (descendants.Any())
                {
                    List<XElement> metatagElements = descendants[0].Descendants().Where(e => e.Name.LocalName == "property").ToList();
                    returnTagList.AddRange(GetDescriptorsFromPropertyElements(metatagElements));
                }
            }

            return returnTagList;
        }

        /// <summary>
        /// Keeps document order and skips property elements without a tag attribute.
        /// </summary>
        private List<TagDescriptor> GetDescriptorsFromPropertyElements(List<XElement> properties)
        {
            var tagDescriptors = new List<TagDescriptor>();

            properties.ForEach(p =>
            {
                var tagName = p.Attribute("tag")?.Value;
                if (tagName != null)
                    tagDescriptors.Add(new TagDescriptor
                                       {
                                           Id = tagName,
                                       });

            });

            return tagDescriptors;
        }

        /// <summary>
        /// Returns the first element's local name; an empty sequence or non-XElement input gives
        /// null.
        /// </summary>
        private string GetResourceType(object propertyValue)
        {
            if (propertyValue is IEnumerable<XElement> variantArrayElements)
            {
                var descendants = variantArrayElements.ToList();
                if (descendants.Any())
                {
                    return descendants[0].Name.LocalName; //resourcetype
                }
            }

            return null;
        }
    }
}

/*
 * Turns XML configuration elements into tag groups, named type definitions and metatags, filling
 * each model from element attributes. ReadTagGroup and ReadMetatag both parse restrictions from
 * attributes, then, when any nullable restriction is still missing, climb the parentgroups chain
 * through the groups already held in TagsCache and fill only the missing values. ReadMetatag
 * resolves a tag's type either from an inline type element or by looking the type name up in the
 * cached type definitions. Groups and type definitions must therefore be cached before the tags
 * that refer to them are read. Unparseable attribute values mostly end up null, false or unset
 * rather than raising errors; a picklist value's allow attribute is the exception.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Models.Administration.Tags;
using BrasaRio.Services.Models.Tags;

namespace BrasaRio.Services.Concrete.Internal.Tags
{
    /// <summary>
    /// Takes xml and returns TagGroup, TypeDefinitions and Tags
    /// </summary>
    public class TagReader
    {
        /// <summary>
        /// Builds a group from its group, displayname, parentgroups and sequence attributes; a
        /// missing parentgroups becomes an empty string, which later lookups treat as having no
        /// parent. Ancestor groups must already be in tagsCache.Groups for inheritance to find
        /// them.
        /// </summary>
        internal TagGroup ReadTagGroup(XElement groupElement, TagsCache tagsCache)
        {
            var newTagGroup = new TagGroup
            {
                TagDescriptor = new TagDescriptor
                                {
                                    Id   = groupElement.Attribute("group")?.Value,
                                    DisplayName = groupElement.Attribute("displayname")?.Value,
                                },
                ParentGroupName = groupElement.Attribute("parentgroups")?.Value ?? string.Empty,
                Sequence = groupElement.Attribute("sequence")?.Value,
            };

            var tagRestrictions = LoadRestrictionsFromXmlElement(groupElement);

            if (tagRestrictions.HasNullRestrictions)
            {
                // Inherited values are resolved into a separate object first, so only fields still
                // null on the element's own restrictions take them; values set in attributes are
                // never overwritten.
                var parentRestrictions = DefaultRestrictionsForTagItem(groupElement, tagsCache);
                CopyRestrictions(tagRestrictions, parentRestrictions);
            }

            newTagGroup.Restrictions = tagRestrictions;

            return newTagGroup;
        }

        /// <summary>
        /// The element's local name decides IsPicklist. Base type and constraints come from the
        /// first descendant, in document order, whose local name is listed in TagTypes.All; with
        /// none, Type keeps its default value.
        /// </summary>
        internal TypeDefinition ReadTypeDefinition(XElement typeElement)
        {
            var typeDefinition = new TypeDefinition
                                 {
                                     Name = typeElement.Attribute("name")?.Value,
                                     IsPicklist = typeElement.Name.LocalName == "picklist",
                                     DefaultValue = typeElement.Attribute("default")?.Value,
                                 };

            var firstDescendantWithConstraints = typeElement.Descendants().FirstOrDefault(e => TagTypes.All.Contains(e.Name.LocalName));
            if (firstDescendantWithConstraints != null)
            {
                SetTypeDefinition(typeDefinition, firstDescendantWithConstraints);
            }

            if (typeDefinition.IsPicklist)
            {
                ReadPicklistValues(typeDefinition, typeElement);
            }

            return typeDefinition;
        }

        /// <summary>
        /// Sequence falls back to the display name when the sequence attribute is absent.
        /// </summary>
        internal Tag ReadMetatag(XElement metatagElement, TagsCache tagsCache)
        {
            var newTag = new Tag();
            newTag.TagDescriptor = new TagDescriptor
                                   {
                                       Id = metatagElement.Attribute("tag")?.Value,
                                       DisplayName = metatagElement.Attribute("displayname")?.Value,
                                   };
            newTag.ParentGroupName = metatagElement.Attribute("parentgroups")?.Value ?? string.Empty;
            newTag.Tooltip = metatagElement.Attribute("tooltip")?.Value;
            newTag.Sequence = metatagElement.Attribute("sequence")?.Value ?? newTag.TagDescriptor.DisplayName;

            // Needs tagsCache.TypeDefinitions loaded whenever the element names its type through a
            // type attribute.
            newTag.TypeDefinitionModel = ReadTagTypeDefinition(metatagElement, tagsCache);

            var tagRestrictions = LoadRestrictionsFromXmlElement(metatagElement);

            // Same inheritance as for groups: explicit attribute values stay, and null ones are
            // taken from the nearest ancestor group that sets them.
            if (tagRestrictions.HasNullRestrictions)
            {
                var parentRestrictions = DefaultRestrictionsForTagItem(metatagElement, tagsCache);
                CopyRestrictions(tagRestrictions, parentRestrictions);
            }

            newTag.Restrictions = tagRestrictions;
            return newTag;
        }

        /// <summary>
        /// Each flag is parsed on its own. The five nullable flags stay null when the attribute is
        /// absent or not a bool (queryable="yes" gives null), and null is what marks a flag for
        /// inheritance. Occurrence always gets a value and is not inherited.
        /// </summary>
        internal Restrictions LoadRestrictionsFromXmlElement(XElement tagItemElement)
        {
            return new Restrictions
                   {
                       MultipleOccurrenceAllowed = GetMultipleOccurrenceAllowed(tagItemElement.Attribute("occurrence")?.Value),
                       IsViewable = ParseViewableEditable(tagItemElement.Attribute("viewable")?.Value),
                       IsEditable = ParseViewableEditable(tagItemElement.Attribute("editable")?.Value),
                       IsQueryable = bool.TryParse(tagItemElement.Attribute("queryable")?.Value, out var isQueryable)
                           ? isQueryable
                           : (bool?) null,
                       CanUseAsColumn = bool.TryParse(tagItemElement.Attribute("displaycolumn")?.Value, out var canUseAsColumn)
                           ? canUseAsColumn
                           : (bool?) null,
                       CanUseForFolder = bool.TryParse(tagItemElement.Attribute("foldermetatag")?.Value, out var canUseForFolder)
                           ? canUseForFolder
                           : (bool?) null
                   };
        }

        /// <summary>
        /// Returns a fresh Restrictions filled only from the element's ancestor groups; with no
        /// parentgroups attribute or no matching cached group, every field keeps its default.
        /// </summary>
        internal Restrictions DefaultRestrictionsForTagItem(XElement tagItemElement, TagsCache tagsCache)
        {
            var newRestrictions = new Restrictions();

            var parentGroupNames = tagItemElement.Attribute("parentgroups")?.Value ?? string.Empty;
            SetParentRestrictions(newRestrictions, parentGroupNames, tagsCache);

            return newRestrictions;
        }

        /// <summary>
        /// Restrictions are found at group level.
        /// </summary>
        private void SetParentRestrictions(Restrictions restrictions, string parentGroupName, TagsCache tagsCache)
        {
            // The recursion stops when the name is empty, when no cached group matches it, when
            // the matched group has no Restrictions, or once HasNullRestrictions is false. The
            // whole parentgroups string is matched as one name. Example: editable is unset on the
            // tag, parent A also leaves it null, and A's parent B sets it to false. The first pass
            // copies A's values and the second copies B's false.
            if (!string.IsNullOrEmpty(parentGroupName))
            {
                Restrictions parentRestrictions = null;
                string parentGroupNames = string.Empty;

                // Get parent's restrictions and parent's group names
                var parentGroup = tagsCache.Groups.FirstOrDefault(g => g.TagDescriptor.Name == parentGroupName);
                if (parentGroup != null)
                {
                    parentRestrictions = parentGroup.Restrictions;
                    parentGroupNames = parentGroup.ParentGroupName;
                }

                // Copy NULL restrictions from parent group
                if (parentRestrictions != null)
                {
                    CopyRestrictions(restrictions, parentRestrictions);

                    if (restrictions.HasNullRestrictions)
                        SetParentRestrictions(restrictions, parentGroupNames, tagsCache);
                }
            }
        }
        /// <summary>
        /// Only fields that are still null are filled, so a value set by the element or by a nearer
        /// ancestor takes precedence over one further up.
        /// </summary>
        private void CopyRestrictions(Restrictions restrictions, Restrictions parentRestrictions)
        {
            if (!restrictions.IsViewable.HasValue)
                restrictions.IsViewable = parentRestrictions.IsViewable;
            if (!restrictions.IsEditable.HasValue)
                restrictions.IsEditable = parentRestrictions.IsEditable;
            if (!restrictions.IsQueryable.HasValue)
                restrictions.IsQueryable = parentRestrictions.IsQueryable;
            if (!restrictions.CanUseAsColumn.HasValue)
                restrictions.CanUseAsColumn = parentRestrictions.CanUseAsColumn;
            if (!restrictions.CanUseForFolder.HasValue)
                restrictions.CanUseForFolder = parentRestrictions.CanUseForFolder;
        }

        /// <summary>
        /// Occurrence is read as a bool first, then as a count where only 0 or 1 means a single
        /// occurrence. So "true", "3" and "-1" give true, while "1", "0", a missing value or an
        /// unreadable value give false.
        /// </summary>
        private bool GetMultipleOccurrenceAllowed(string attributeValue)
        {
            if (bool.TryParse(attributeValue, out var allowsMultiple))
                return allowsMultiple;
            else if (int.TryParse(attributeValue, out var numberOfOccurrence))
                return numberOfOccurrence < 0 || numberOfOccurrence > 1;
            return false;
        }

        /// <summary>
        /// Sets Type from the element's local name. For string, integer and decimal it attaches
        /// constraints only when a constraint attribute is present. A null element or an unlisted
        /// name matches no case and leaves the definition unchanged.
        /// </summary>
        private void SetTypeDefinition(TypeDefinition typeDefinition, XElement typeValueElement)
        {
            string attrValue;

            switch (typeValueElement?.Name.LocalName)
            {
                case "string":
                    typeDefinition.Type = TagType.String;
                    attrValue = typeValueElement.Attribute("regex")?.Value;
                    if (attrValue != null)
                    {
                        typeDefinition.Constraints = new StringConstraints
                                                     {
                                                         Regex = attrValue
                                                     };
                    }
                    return;
                case "integer":
                    typeDefinition.Type = TagType.Integer;
                    var minVal = typeValueElement.Attribute("min")?.Value;
                    var maxVal = typeValueElement.Attribute("max")?.Value;
                    // Constraints are created when min or max is non-empty, but a bound that does
                    // not parse as int is left unset: min="abc" max="10" yields constraints with
                    // only MaxValue 10.
                    if (!(string.IsNullOrEmpty(minVal) && string.IsNullOrEmpty(maxVal)))
                    {
                        typeDefinition.Constraints = new IntegerConstraints();

                        if (int.TryParse(minVal, out var minIntVal))
                        {
                            ((IntegerConstraints)typeDefinition.Constraints).MinValue = minIntVal;
                        }

                        if (int.TryParse(maxVal, out var maxIntVal))
                        {
                            ((IntegerConstraints)typeDefinition.Constraints).MaxValue = maxIntVal;
                        }
                    }
                    return;
                case "decimal":
                    typeDefinition.Type = TagType.Decimal;
                    var minimumValue = typeValueElement.Attribute("min")?.Value;
                    var maximumValue = typeValueElement.Attribute("max")?.Value;
                    var resolution = typeValueElement.Attribute("resolution")?.Value;

                    if (!(string.IsNullOrEmpty(maximumValue) && string.IsNullOrEmpty(minimumValue) && string.IsNullOrEmpty(resolution)))
                    {
                        typeDefinition.Constraints = new DecimalConstraints();

                        // Bounds use the invariant culture, so "2.5" reads the same whatever the
                        // server locale is.
                        if (decimal.TryParse(minimumValue, NumberStyles.Number, CultureInfo.InvariantCulture, out var minDecVal))
                        {
                            ((DecimalConstraints)typeDefinition.Constraints).MinValue = minDecVal;
                        }

                        if (decimal.TryParse(maximumValue, NumberStyles.Number, CultureInfo.InvariantCulture, out var maxDecVal))
                        {
                            ((DecimalConstraints)typeDefinition.Constraints).MaxValue = maxDecVal;
                        }

                        if (decimal.TryParse(resolution, NumberStyles.Number, CultureInfo.InvariantCulture, out var resVal))
                        {
                            // Resolution is stored as a count of decimal places: "0.01" gives
                            // |log10 0.01| = 2, while "0.05" gives about 1.3 and is dropped. A
                            // resolution of 0 yields an infinite logarithm, and a negative one
                            // yields NaN; both fail the whole-number test.
                            double res = System.Math.Abs(System.Math.Log10((double)resVal));
                            // Resolution is only applied when it is a power of 10.
                            if (res % 1 == 0)
                            {
                                ((DecimalConstraints)typeDefinition.Constraints).Resolution = (int)res;
                            }
                        }
                    }
                    return;
                case "date":
                    typeDefinition.Type = TagType.Date;
                    return;
                case "username":
                    typeDefinition.Type = TagType.UserName;
                    return;
                case "filesize":
                    typeDefinition.Type = TagType.FileSize;
                    return;
                case "template":
                    typeDefinition.Type = TagType.Template;
                    break;
            }
        }

        /// <summary>
        /// Replaces Values with the value elements whose direct parent is a picklist element, in
        /// document order. Title is the element text, and Value is realvalue when present,
        /// otherwise that same text.
        /// </summary>
        private void ReadPicklistValues(TypeDefinition typeDefinition, XElement typeElement)
        {
            typeDefinition.Values = new List<PickListValue>();

            var descendants = typeElement.Descendants().Where(e => e.Name.LocalName == "value" && e.Parent?.Name.LocalName == "picklist").ToList();
            foreach (var descendant in descendants)
            {
                var pickListValue = new PickListValue
                                    {
                                        Title = descendant.Value,
                                        Value = descendant.Attribute("realvalue")?.Value ?? descendant.Value,
                                    };

                var allowAttrValue = descendant.Attribute("allow")?.Value;
                if (allowAttrValue != null)
                {
                    // bool.Parse throws FormatException for text other than true or false, so an
                    // invalid allow attribute aborts the read; an absent one leaves Allow at its
                    // default.
                    pickListValue.Allow = bool.Parse(allowAttrValue);
                }

                typeDefinition.Values.Add(pickListValue);
            }
        }

        /// <summary>
        /// A type is resolved from an inline type element when there is no type attribute.
        /// Otherwise it is matched case-insensitively against the cached definitions, and failing
        /// that, a bare definition is built from the name.
        /// </summary>
        private TypeDefinition ReadTagTypeDefinition(XElement metatagElement, TagsCache tagsCache)
        {
            string typeName;
            var type = metatagElement.Attribute("type")?.Value;
            TypeDefinition typeDefinition;
            // This branch always produces a definition, so the fallback below is skipped. If no
            // descendant is a listed type, SetTypeDefinition receives null and Type keeps its
            // default.
            if (string.IsNullOrEmpty(type))
            {
                var firstDescendantWithConstraints = metatagElement.Descendants().FirstOrDefault(e => TagTypes.All.Contains(e.Name.LocalName));
                typeDefinition = new TypeDefinition();
                SetTypeDefinition(typeDefinition, firstDescendantWithConstraints);
                typeName = firstDescendantWithConstraints?.Name.LocalName;
            }
            else
            {
                typeName = type;
                // "builtin:integer" becomes "integer"; only the text between the first and second
                // colons is kept.
                if (type.StartsWith("builtin:"))
                    typeName = type.Split(':')[1];
                typeDefinition = tagsCache.TypeDefinitions.FirstOrDefault(t => string.Equals(t.Name, typeName, System.StringComparison.OrdinalIgnoreCase));
            }

            // Reached only when a named type is missing from the cache. type="builtin:date"
            // without a cached "date" definition still becomes Date, while an unknown name becomes
            // String without constraints.
            if (typeDefinition == null)
            {
                typeDefinition = new TypeDefinition();
                
                switch (typeName.ToLower())
                {
                    case "string":    typeDefinition.Type = TagType.String;    break;
                    case "integer":   typeDefinition.Type = TagType.Integer;   break;
                    case "decimal":   typeDefinition.Type = TagType.Decimal;    break;
                    case "date":      typeDefinition.Type = TagType.Date;      break;
                    case "username":  typeDefinition.Type = TagType.UserName;  break;
                    case "filesize":  typeDefinition.Type = TagType.FileSize;  break;
                    case "template":  typeDefinition.Type = TagType.Template;  break;
                    default:          typeDefinition.Type = TagType.String;    break;
                }
            }

            // IsMultiline is set on a copy when the definition comes from the cache, so other
            // fields using that named type are not affected.
            if (int.TryParse(metatagElement.Attribute("numberoflines")?.Value, out var numberOfLines))
            {
                // Only more than one line, or -1, sets IsMultiline; 0, 1 and other negatives leave
                // it untouched. The copy is shallow, so Constraints and Values stay shared with
                // the cached definition.
                if (numberOfLines > 1 || numberOfLines == -1)
                {
                    var cachedDefinition = typeDefinition;
                    if (tagsCache.TypeDefinitions.Any(t => ReferenceEquals(t, cachedDefinition)))
                        typeDefinition = CopyTypeDefinition(typeDefinition);
                    typeDefinition.IsMultiline = true;
                }
            }

            return typeDefinition;
        }

        private TypeDefinition CopyTypeDefinition(TypeDefinition source)
        {
            return new TypeDefinition
                   {
                       Name = source.Name,
                       FilePath = source.FilePath,
                       IsPicklist = source.IsPicklist,
                       DefaultValue = source.DefaultValue,
                       Type = source.Type,
                       Constraints = source.Constraints,
                       Values = source.Values,
                       IsMultiline = source.IsMultiline,
                   };
        }


        /// <summary>
        /// A missing attribute or non-numeric, non-bool text gives null, which lets the flag be
        /// inherited from parent groups. Numeric text maps to a bool, for example "3" and "7" give
        /// true and "0" gives false.
        /// </summary>
        internal bool? ParseViewableEditable(string attributeValue)
        {
            // Viewable and Editable attributes can be specified using different formats.
            if (bool.TryParse(attributeValue, out var result))
                return result;
            else if (int.TryParse(attributeValue, out var intResult))
            {
                if (intResult >= 1 && intResult <= 5)
                {
                    return (intResult >= 1 && intResult <= 5);
                }
                else
                {
                    return (intResult >= 6 && intResult <= 9);
                }
            }
            return null;
        }
    }
}

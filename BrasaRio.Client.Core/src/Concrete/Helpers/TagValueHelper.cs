/*
 * Converts stored tag values into editable ObjectTagValue rows, then reads the edits back and
 * detects changes. MapTagValues and AddRemoveTags fill an ObservableCollection with rows built
 * from each tag's definition. GetTagValuesToSet and TagsWereChanged first copy PickValue or
 * DateValue into Value on the rows, then compare against the initial values. The remaining methods
 * compare id lists for order, additions and removals. Rows and stored values are always matched by
 * Id.
 */
using BrasaRio.Client.Core.Models.Tags;
using BrasaRio.Services.Models.Tags;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System;
using System.Globalization;
using BrasaRio.Services.Abstracts.Tags;

namespace BrasaRio.Client.Core.Concrete.Helpers
{
    public class TagValueHelper
    {
        /// <summary>
        /// Appends one row per stored value, in stored order; a value whose id is not in allTags is
        /// skipped without notice. Template-type tags take their choices from templateValues,
        /// others from the definition's own Values.
        /// </summary>
        internal void MapTagValues(List<TagValue> tagValues, List<ITag> allTags, List<PickListValue> templateValues, ObservableCollection<ObjectTagValue> mappedCollection, bool isRequired, bool isNotEmpty)
        {
            tagValues.ForEach(v =>
            {
                ITag tag = allTags.FirstOrDefault(a => a.Descriptor.Id == v.Id);
                if (tag == null)
                {
                    return;
                }

                ObjectTagValue tagValue = new()
                {
                    Name = tag.Descriptor.Name,
                    Namespace = tag.Descriptor.Namespace,
                    DisplayName = tag.Descriptor.DisplayName,
                    IsPickList = tag.TypeDefinition?.IsPicklist ?? tag.TypeDefinition.Type == TagType.Template,
                    IsDate = tag.TypeDefinition.Type == TagType.Date,
                    ToolTip = tag.Tooltip,
                    IsMultiline = tag.TypeDefinition.IsMultiline,
                    IsSingleLine = !tag.TypeDefinition.IsMultiline && tag.TypeDefinition.Type != TagType.Date,
                    PossibleValues = tag.TypeDefinition.Type == TagType.Template ? GetPickValues(templateValues) : GetPickValues(tag.TypeDefinition.Values),
                    IsRequired = isRequired,
                    IsNotEmpty = isNotEmpty,
                    Value = v.Value ?? tag.TypeDefinition.DefaultValue,
                    TagType = tag.TypeDefinition.Type,
                    IsTextField = tag.TypeDefinition.Type != TagType.Date
                };
                // A picklist row switches off date, text and single-line editing so only the
                // picker applies. PickValue takes the raw stored value, not the default that Value
                // may have fallen back to.
                if (tagValue.IsPickList)
                {
                    tagValue.IsDate = false;
                    tagValue.IsTextField = false;
                    tagValue.IsSingleLine = false;
                    tagValue.PickValue = v.Value;
                }
                else
                {
                    if (tagValue.IsDate)
                    {
                        // Stored date text is parsed with the current culture; text that does not
                        // parse makes Convert.ToDateTime throw FormatException.
                        tagValue.DateValue = Convert.ToDateTime(v.Value, CultureInfo.CurrentCulture);
                    }
                }
                tagValue.MultilineHeight = 25;

                mappedCollection.Add(tagValue);
            });
        }

        /// <summary>
        /// Brings the collection in line with tagIds. It adds a default-valued row for each id not
        /// present yet and known in allTags, then removes rows whose id is absent unless they are
        /// required. Example: rows {A, B required} and ids {A, C} end as {A, B, C}. New rows go at
        /// the end, so existing order is kept.
        /// </summary>
        internal void AddRemoveTags(List<string> tagIds, List<ITag> allTags, List<PickListValue> templateValues, ObservableCollection<ObjectTagValue> tagsCollection, bool isRequired, bool isNotEmpty)
        {
            foreach (string tagId in tagIds)
            {
                // On an empty collection All is true, so every known id gets a row.
                if (tagsCollection.All(t => t.Id != tagId))
                {
                    ITag tag = allTags.FirstOrDefault(t => t.Descriptor.Id == tagId);
                    if (tag == null)
                    {
                        continue;
                    }

                    ObjectTagValue tagValue = new()
                    {
                        Name = tag.Descriptor.Name,
                        Namespace = tag.Descriptor.Namespace,
                        DisplayName = tag.Descriptor.DisplayName,
                        IsPickList = tag.TypeDefinition?.IsPicklist ?? tag.TypeDefinition.Type == TagType.Template,
                        IsDate = tag.TypeDefinition.Type == TagType.Date,
                        IsMultiline = tag.TypeDefinition.IsMultiline,
                        IsSingleLine = !tag.TypeDefinition.IsMultiline && tag.TypeDefinition.Type != TagType.Date,
                        PossibleValues = tag.TypeDefinition.Type == TagType.Template ? GetPickValues(templateValues) : GetPickValues(tag.TypeDefinition.Values),
                        IsRequired = isRequired,
                        ToolTip = tag.Tooltip,
                        IsNotEmpty = isNotEmpty,
                        Value = tag.TypeDefinition.DefaultValue,
                        TagType = tag.TypeDefinition.Type,
                        IsTextField = tag.TypeDefinition.Type != TagType.Date
                    };
                    if (tagValue.IsPickList)
                    {
                        tagValue.IsDate = false;
                        tagValue.IsSingleLine = false;
                        tagValue.IsTextField = false;
                        // A new picklist row preselects the definition's default value.
                        tagValue.PickValue = tagValue.Value;
                    }
                    else if (tagValue.IsDate)
                    {
                        // A new date row starts at the current local date and time.
                        tagValue.DateValue = DateTime.Now;
                    }
                    tagValue.MultilineHeight = 25;

                    tagsCollection.Add(tagValue);
                }
            }

            // The rows to drop are copied to a list first, because removing from the collection
            // while enumerating it would throw.
            List<ObjectTagValue> itemsToRemove = tagsCollection.Where(t => !tagIds.Contains(t.Id) && !t.IsRequired).ToList();
            foreach (ObjectTagValue itemToRemove in itemsToRemove)
            {
                tagsCollection.Remove(itemToRemove);
            }
        }

        /// <summary>
        /// A null list gives null. Otherwise the items are copied into a new collection, so changes
        /// to it do not alter the source list.
        /// </summary>
        public ObservableCollection<PickListValue> GetPickValues(List<PickListValue> list)
        {
            if (list == null)
            {
                return null;
            }

            return new ObservableCollection<PickListValue>(list);
        }

        /// <summary>
        /// Returns id and value for each row with a non-null value that is new or differs from its
        /// initial value. Example: initial {A:"x"} and rows A="x", B="y" return only B. A row
        /// cleared to null is never returned. It also overwrites Value on picklist and date rows as
        /// a side effect.
        /// </summary>
        internal List<TagValue> GetTagValuesToSet(List<TagValue> initialValues, ObservableCollection<ObjectTagValue> tags)
        {
            List<TagValue> tagValuesToSet = new();
            foreach (ObjectTagValue tag in tags)
            {
                if (tag.IsPickList)
                {
                    tag.Value = tag.PickValue;
                }

                if (tag.IsDate)
                {
                    tag.Value = tag.DateValue;
                }

                // A null initialValues makes every row with a value count as new.
                TagValue initialValue = initialValues?.FirstOrDefault(v => v.Id == tag.Id);

                // Values are compared by value; a date is compared against the stored text parsed
                // as a date.
                if (tag.Value != null && (initialValue == null || ValueDiffers(tag, initialValue.Value)))
                {
                    tagValuesToSet.Add(new TagValue
                    {
                        Id = tag.Id,
                        Value = tag.Value
                    });
                }
            }

            return tagValuesToSet;
        }

        /// <summary>
        /// Reports true if the id sets differ or, when they match, if any value differs. Order
        /// alone is not a change here; TagsOrderWasChanged covers that. initialValues must not be
        /// null. The loop does not stop at the first change, so every picklist and date row has its
        /// Value refreshed.
        /// </summary>
        internal bool TagsWereChanged(List<TagValue> initialValues, ObservableCollection<ObjectTagValue> tags)
        {
            List<string> initialTagIds = initialValues.Select(i => i.Id).ToList();
            List<string> tagIds = tags.Select(t => t.Id).ToList();

            bool anyChange = TagsAddedOrRemoved(initialTagIds, tagIds);

            if (!anyChange)
            {
                foreach (ObjectTagValue tagValue in tags)
                {
                    // The id sets match at this point, so each row finds its initial value.
                    TagValue intialValue = initialValues.FirstOrDefault(t => t.Id == tagValue.Id);

                    if (tagValue.IsPickList)
                    {
                        tagValue.Value = tagValue.PickValue;
                    }

                    if (tagValue.IsDate)
                    {
                        tagValue.Value = tagValue.DateValue;
                    }

                    if (ValueDiffers(tagValue, intialValue.Value))
                    {
                        anyChange = true;
                    }
                }
            }

            return anyChange;
        }

        /// <summary>
        /// Uses static Equals, so two nulls are equal and boxed values must match in both type and
        /// value; the int 5 differs from the string "5". For a date row the initial value is parsed
        /// with the current culture and compared including its time part.
        /// </summary>
        private static bool ValueDiffers(ObjectTagValue tag, object initial)
        {
            if (tag.IsDate)
            {
                return !Equals(Convert.ToDateTime(initial, CultureInfo.CurrentCulture), tag.Value);
            }

            return !Equals(initial, tag.Value);
        }

        internal bool TagsOrderWasChanged(List<TagValue> initialValues, ObservableCollection<ObjectTagValue> tags)
        {
            List<string> initialTagIds = initialValues.Select(i => i.Id).ToList();
            List<string> tagIds = tags.Select(t => t.Id).ToList();

            // Any difference in count, membership or order returns true; ["A","B"] against
            // ["B","A"] gives true.
            return !initialTagIds.SequenceEqual(tagIds);
        }

        internal bool TagsAddedOrRemoved(List<string> initialTagIds, List<string> newTagIds)
        {
            // The lists are treated as sets, so order and duplicates are ignored; ["A","A"]
            // against ["A"] gives false.
            return TagsAdded(initialTagIds, newTagIds) || TagsRemoved(initialTagIds, newTagIds);
        }

        internal bool TagsAdded(List<string> initialTagIds, List<string> newTagIds)
        {
            return newTagIds.Any(newTagId => !initialTagIds.Contains(newTagId));
        }

        internal bool TagsRemoved(List<string> initialTagIds, List<string> newTagIds)
        {
            return initialTagIds.Any(initialTagId => !newTagIds.Contains(initialTagId));
        }
    }
}

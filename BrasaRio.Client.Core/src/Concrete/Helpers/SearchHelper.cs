/*
 * Builds a default search condition for a tag, choosing the condition class from the tag's
 * descriptor id and then its type definition. One fixed id always yields a content search that
 * matches all words. Any other tag flagged as a picklist gets a picklist condition whatever its
 * type. The rest map by type, with strings as the fallback.
 */
using System;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Models.Search;
using BrasaRio.Services.Models.Tags;

namespace BrasaRio.Client.Core.Concrete.Helpers
{
    public class SearchHelper
    {
        public TagSearchCondition CreateCondition(ITag tag)
        {
            switch (tag.Descriptor.Id)
            {
                // This id is checked before the type definition, so a content-search tag never
                // reaches the picklist or type checks below.
                case "BRASARIO:content-search":
                {
                    return new ContentSearchCondition
                    {
                        Tag = tag.Descriptor,
                        Operator = ContentSearchOperator.AllWords
                    };
                }

                default:
                {
                    // The property pattern is false for a null TypeDefinition, so such a tag skips
                    // this branch and reaches the type switch with a null type.
                    if (tag.TypeDefinition is { IsPicklist: true })
                    {
                        return new PicklistSearchCondition
                        {
                            Tag = tag.Descriptor
                        };
                    }

                    // A null TypeDefinition makes this switch value null, which matches no case
                    // and ends at the string default.
                    switch (tag.TypeDefinition?.Type)
                    {
                        case TagType.String:
                            return new StringSearchCondition
                            {
                                Tag = tag.Descriptor
                            };
                        case TagType.Date:
                            // The condition starts at today's date, time part midnight, in local
                            // time.
                            return new DateSearchCondition
                            {
                                Tag = tag.Descriptor,
                                Value = DateTime.Today
                            };
                        case TagType.Integer:
                            return new IntegerSearchCondition
                            {
                                Tag = tag.Descriptor
                            };
                        case TagType.Decimal:
                            return new DecimalSearchCondition
                            {
                                Tag = tag.Descriptor
                            };
                        case TagType.UserName:
                            return new UserSearchCondition
                            {
                                Tag = tag.Descriptor
                            };
                        case TagType.FileSize:
                            return new FileSizeSearchCondition
                            {
                                Tag = tag.Descriptor
                            };
                        // Types with no dedicated condition, and a missing type, are searched as
                        // plain strings.
                        default:
                            return new StringSearchCondition
                            {
                                Tag = tag.Descriptor
                            };
                    }
                }
            }
        }
    }
}

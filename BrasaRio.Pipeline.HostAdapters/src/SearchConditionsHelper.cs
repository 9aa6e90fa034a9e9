/*
 * Turns search conditions that arrive as add-in contract types into host view types; the client's
 * SearchConditionsHelper then maps those host view types on to service models. The condition
 * Convert checks each concrete contract type with `is`, casts it and builds the host condition of
 * the same name. It passes the operator, tag and unit to private overloads that C# picks by static
 * type. The two public overloads convert the object type and the search type of a whole search.
 * Nothing is cached or shared between calls, and each unmapped value ends in an exception rather
 * than a default.
 */
using System;
using BrasaRio.Pipeline.HostViews.Models.Search;
using Tag = BrasaRio.Pipeline.HostViews.Models.Tag;

namespace BrasaRio.Pipeline.HostAdapters
{
    /// <summary>
    /// Converts add-in search conditions, operators, units and search kinds into the host's own
    /// types, member by member, so the host never holds an add-in contract type.
    /// </summary>
    public static class SearchConditionsHelper
    {
        /// <summary>
        /// Each concrete contract condition maps to the host condition of the same name; any other
        /// type, including null, throws NotSupportedException.
        /// </summary>
        public static HostViews.Models.Search.ISearchCondition Convert(AddInContracts.Models.Search.ISearchCondition condition)
        {
            // The type checks are exact-type tests on sealed-looking shapes, so if a contract
            // condition ever derives from another, the earlier branch wins and order matters.
            if (condition is AddInContracts.Models.Search.ContentSearchCondition)
            {
                // The explicit cast after the `is` test cannot fail, because the test has just
                // confirmed the type.
                var contentCond = (AddInContracts.Models.Search.ContentSearchCondition)condition;
                // An operator with no case throws ArgumentOutOfRangeException from inside this
                // initializer, so no half-built host condition is returned.
                return new HostViews.Models.Search.ContentSearchCondition
                    {
                        Operator = Convert(contentCond.Operator),
                        PropertyName = contentCond.PropertyName,
                        Tag = Convert(contentCond.Tag),
                        Value = contentCond.Value,
                    };
            }
            // A null condition fails every `is` test, so it falls through all branches to the
            // final throw and never reaches a cast.
            if (condition is AddInContracts.Models.Search.DateSearchCondition)
            {
                var dateCond = (AddInContracts.Models.Search.DateSearchCondition)condition;
                // Relative operators such as ThisWeek or LastMonth carry no range here; only the
                // operator name crosses, and Value is copied unchanged.
                return new HostViews.Models.Search.DateSearchCondition
                {
                    Operator = Convert(dateCond.Operator),
                    PropertyName = dateCond.PropertyName,
                    Tag = Convert(dateCond.Tag),
                    Value = dateCond.Value,
                };
            }
            // Decimal conditions have the same four fields; the operator goes to whichever Convert
            // overload matches the static type of that property.
            if (condition is AddInContracts.Models.Search.DecimalSearchCondition)
            {
                var decimalCond = (AddInContracts.Models.Search.DecimalSearchCondition)condition;
                return new HostViews.Models.Search.DecimalSearchCondition
                {
                    Operator = Convert(decimalCond.Operator),
                    PropertyName = decimalCond.PropertyName,
                    Tag = Convert(decimalCond.Tag),
                    Value = decimalCond.Value,
                };
            }
            // This is the only condition with a unit, and only the unit's name is mapped, so 500
            // with KB stays 500 with KB and Value is not scaled.
            if (condition is AddInContracts.Models.Search.FileSizeSearchCondition)
            {
                var fileSizeCond = (AddInContracts.Models.Search.FileSizeSearchCondition)condition;
                return new HostViews.Models.Search.FileSizeSearchCondition
                {
                    Operator = Convert(fileSizeCond.Operator),
                    PropertyName = fileSizeCond.PropertyName,
                    Tag = Convert(fileSizeCond.Tag),
                    Value = fileSizeCond.Value,
                    Unit = Convert(fileSizeCond.Unit),
                };
            }
            if (condition is AddInContracts.Models.Search.IntegerSearchCondition)
            {
                var intCond = (AddInContracts.Models.Search.IntegerSearchCondition)condition;
                return new HostViews.Models.Search.IntegerSearchCondition
                {
                    Operator = Convert(intCond.Operator),
                    PropertyName = intCond.PropertyName,
                    Tag = Convert(intCond.Tag),
                    Value = intCond.Value,
                };
            }
            // Picklist conditions carry no operator, so only the property, tag and value are
            // copied.
            if (condition is AddInContracts.Models.Search.PicklistSearchCondition)
            {
                // No operator overload is called here, so a picklist condition never reaches the
                // ArgumentOutOfRangeException path.
                var picklistCond = (AddInContracts.Models.Search.PicklistSearchCondition)condition;
                return new HostViews.Models.Search.PicklistSearchCondition
                {
                    PropertyName = picklistCond.PropertyName,
                    Tag = Convert(picklistCond.Tag),
                    Value = picklistCond.Value,
                };
            }
            // A quick search holds only free text, with no property, tag or operator.
            if (condition is AddInContracts.Models.Search.QuickSearchCondition)
            {
                var quickSearchCondition = (AddInContracts.Models.Search.QuickSearchCondition)condition;
                return new HostViews.Models.Search.QuickSearchCondition
                    {
                        Text = quickSearchCondition.Text
                    };
            }
            // The first `is` match wins, so the order of these branches only matters if one
            // contract condition type derives from another.
            if (condition is AddInContracts.Models.Search.StringSearchCondition)
            {
                var stringCond = (AddInContracts.Models.Search.StringSearchCondition)condition;
                return new HostViews.Models.Search.StringSearchCondition
                {
                    Operator = Convert(stringCond.Operator),
                    PropertyName = stringCond.PropertyName,
                    Tag = Convert(stringCond.Tag),
                    Value = stringCond.Value,
                };
            }
            // User conditions, like picklist ones, have no operator to convert.
            if (condition is AddInContracts.Models.Search.UserSearchCondition)
            {
                // As with picklists, nothing here can throw on an enum value, so only an unknown
                // type or a null input makes Convert fail.
                var userCond = (AddInContracts.Models.Search.UserSearchCondition)condition;
                return new HostViews.Models.Search.UserSearchCondition
                {
                    PropertyName = userCond.PropertyName,
                    Tag = Convert(userCond.Tag),
                    Value = userCond.Value,
                };
            }
            // The null-conditional keeps a null condition from raising NullReferenceException
            // here, so the message just shows an empty type name.
            throw new NotSupportedException(string.Format("Condition type {0} not supported", condition?.GetType()));
        }

        /// <summary>
        /// A missing tag stays null rather than becoming an empty host tag.
        /// </summary>
        private static Tag Convert(AddInContracts.Models.Tag tag)
        {
            if (tag != null)
            {
                // All four fields are copied, including DisplayName and Id; the client helper
                // keeps only Name and Namespace when it builds a service TagDescriptor.
                return new Tag
                    {
                        DisplayName = tag.DisplayName,
                        Id = tag.Id,
                        Name = tag.Name,
                        Namespace = tag.Namespace,
                    };
            }
            // Code that reads Tag from a host condition has to allow for null, because a missing
            // contract tag stays missing.
            return null;
        }

        /// <summary>
        /// Operators are matched by name, not cast by number, so the two enums may order their
        /// members differently; any unmapped value throws ArgumentOutOfRangeException.
        /// </summary>
        private static ContentSearchOperator Convert(AddInContracts.Models.Search.ContentSearchOperator searchOperator)
        {
            // The default case throws with the offending value attached. For example, 99 cast to
            // the enum gives ArgumentOutOfRangeException for searchOperator with 99 as the actual
            // value.
            switch (searchOperator)
            {
                case AddInContracts.Models.Search.ContentSearchOperator.AnyWord:
                    return ContentSearchOperator.AnyWord;
                case AddInContracts.Models.Search.ContentSearchOperator.Phrase:
                    return ContentSearchOperator.Phrase;
                case AddInContracts.Models.Search.ContentSearchOperator.AllWords:
                    return ContentSearchOperator.AllWords;
                case AddInContracts.Models.Search.ContentSearchOperator.Advanced:
                    return ContentSearchOperator.Advanced;
                case AddInContracts.Models.Search.ContentSearchOperator.QuickSearch:
                    return ContentSearchOperator.QuickSearch;
                default:
                    // The parameter name is written as a string literal rather than with nameof,
                    // so renaming the parameter leaves this text unchanged.
                    throw new ArgumentOutOfRangeException("searchOperator", searchOperator, null);
            }
        }

        /// <summary>
        /// Seven operators map one to one by name. The cases are ordered differently from the
        /// add-in side's helper, which has no effect because each case is a distinct constant.
        /// </summary>
        private static DateSearchOperator Convert(AddInContracts.Models.Search.DateSearchOperator searchOperator)
        {
            switch (searchOperator)
            {
                case AddInContracts.Models.Search.DateSearchOperator.After:
                    return DateSearchOperator.After;
                case AddInContracts.Models.Search.DateSearchOperator.Exactly:
                    return DateSearchOperator.Exactly;
                case AddInContracts.Models.Search.DateSearchOperator.Before:
                    return DateSearchOperator.Before;
                case AddInContracts.Models.Search.DateSearchOperator.ThisWeek:
                    return DateSearchOperator.ThisWeek;
                case AddInContracts.Models.Search.DateSearchOperator.LastWeek:
                    return DateSearchOperator.LastWeek;
                case AddInContracts.Models.Search.DateSearchOperator.ThisMonth:
                    return DateSearchOperator.ThisMonth;
                case AddInContracts.Models.Search.DateSearchOperator.LastMonth:
                    return DateSearchOperator.LastMonth;
                default:
                    throw new ArgumentOutOfRangeException("searchOperator", searchOperator, null);
            }
        }

        /// <summary>
        /// Two operators, GreaterOrEquals and Less, have cases; any other value throws.
        /// </summary>
        private static FileSizeSearchOperator Convert(AddInContracts.Models.Search.FileSizeSearchOperator searchOperator)
        {
            switch (searchOperator)
            {
                case AddInContracts.Models.Search.FileSizeSearchOperator.GreaterOrEquals:
                    return FileSizeSearchOperator.GreaterOrEquals;
                case AddInContracts.Models.Search.FileSizeSearchOperator.Less:
                    return FileSizeSearchOperator.Less;
                default:
                    throw new ArgumentOutOfRangeException("searchOperator", searchOperator, null);
            }
        }

        /// <summary>
        /// Bytes, KB, MB and GB map to the host members of the same name, whatever their order or
        /// numeric values on either side.
        /// </summary>
        private static FileSizeUnit Convert(AddInContracts.Models.Search.FileSizeUnit unit)
        {
            switch (unit)
            {
                case AddInContracts.Models.Search.FileSizeUnit.Bytes:
                    return FileSizeUnit.Bytes;
                case AddInContracts.Models.Search.FileSizeUnit.GB:
                    return FileSizeUnit.GB;
                case AddInContracts.Models.Search.FileSizeUnit.KB:
                    return FileSizeUnit.KB;
                case AddInContracts.Models.Search.FileSizeUnit.MB:
                    return FileSizeUnit.MB;
                default:
                    throw new ArgumentOutOfRangeException("unit", unit, null);
            }
        }

        /// <summary>
        /// Only Equals, LessOrEquals and GreaterOrEquals are mapped; there is no case for strict
        /// less or strict greater.
        /// </summary>
        private static IntegerSearchOperator Convert(AddInContracts.Models.Search.IntegerSearchOperator searchOperator)
        {
            switch (searchOperator)
            {
                case AddInContracts.Models.Search.IntegerSearchOperator.LessOrEquals:
                    return IntegerSearchOperator.LessOrEquals;
                case AddInContracts.Models.Search.IntegerSearchOperator.Equals:
                    return IntegerSearchOperator.Equals;
                case AddInContracts.Models.Search.IntegerSearchOperator.GreaterOrEquals:
                    return IntegerSearchOperator.GreaterOrEquals;
                default:
                    throw new ArgumentOutOfRangeException("searchOperator", searchOperator, null);
            }
        }

        /// <summary>
        /// Public because callers convert the searched object type apart from any condition.
        /// </summary>
        public static SearchedObjectType Convert(AddInContracts.Models.Search.SearchedObjectType objectType)
        {
            // Files, Folders and Both map by name; any other value throws, with objectType as the
            // parameter name.
            switch (objectType)
            {
                case AddInContracts.Models.Search.SearchedObjectType.Files:
                    return SearchedObjectType.Files;
                case AddInContracts.Models.Search.SearchedObjectType.Folders:
                    return SearchedObjectType.Folders;
                case AddInContracts.Models.Search.SearchedObjectType.Both:
                    return SearchedObjectType.Both;
                default:
                    throw new ArgumentOutOfRangeException("objectType", objectType, null);
            }
        }

        /// <summary>
        /// Public for the same reason; only All and Any are accepted.
        /// </summary>
        public static SearchType Convert(AddInContracts.Models.Search.SearchType searchType)
        {
            switch (searchType)
            {
                case AddInContracts.Models.Search.SearchType.All:
                    return SearchType.All;
                case AddInContracts.Models.Search.SearchType.Any:
                    return SearchType.Any;
                default:
                    throw new ArgumentOutOfRangeException("searchType", searchType, null);
            }
        }

        /// <summary>
        /// Four string operators map by name. As with every overload here, a member added to the
        /// contract enum throws at run time until it gets a case.
        /// </summary>
        private static StringSearchOperator Convert(AddInContracts.Models.Search.StringSearchOperator searchOperator)
        {
            switch (searchOperator)
            {
                case AddInContracts.Models.Search.StringSearchOperator.Contains:
                    return StringSearchOperator.Contains;
                case AddInContracts.Models.Search.StringSearchOperator.Ends:
                    return StringSearchOperator.Ends;
                case AddInContracts.Models.Search.StringSearchOperator.Is:
                    return StringSearchOperator.Is;
                case AddInContracts.Models.Search.StringSearchOperator.Begins:
                    return StringSearchOperator.Begins;
                default:
                    throw new ArgumentOutOfRangeException("searchOperator", searchOperator, null);
            }
        }
    }
}

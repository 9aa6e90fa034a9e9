/*
 * String keys for search value types, plus markers for content and quick searches and an any-value
 * placeholder.
 */
using System.Collections.Generic;

namespace BrasaRio.Services.Constants
{
    internal static class SearchTypes
    {
        internal const string String = "string";
        internal const string Integer = "integer";
        /// <summary>
        /// Date and UserName are capitalised here, unlike the matching TagTypes values "date" and
        /// "username".
        /// </summary>
        internal const string Date = "Date";
        internal const string Decimal = "decimal";
        internal const string UserName = "Username";
        internal const string FileSize = "filesize";
        internal const string PickList = "picklist";
        internal const string Content = "BRASARIO:/content-search";
        internal const string QuickSearch = "BRASARIO:/quick-search";
        internal const string AnyValue = "<ANY>";

        /// <summary>
        /// Lists six field types only; PickList, Content, QuickSearch and AnyValue are left out.
        /// </summary>
        internal static List<string> All = new List<string>
        {
            String,
            Integer,
            Date,
            Decimal,
            UserName,
            FileSize
        };
    }
}

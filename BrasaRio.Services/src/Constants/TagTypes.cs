/*
 * String keys for meta tag value types, all lower case.
 */
using System.Collections.Generic;

namespace BrasaRio.Services.Constants
{
    internal static class TagTypes
    {
        internal const string String = "string";
        internal const string Integer = "integer";
        internal const string Date = "date";
        internal const string Decimal = "decimal";
        internal const string UserName = "username";
        internal const string FileSize = "filesize";
        internal const string Template = "template";

        /// <summary>
        /// Holds all seven constants, including Template, which SearchTypes.All has no counterpart
        /// for.
        /// </summary>
        internal static List<string> All = new List<string>
        {
            String,
            Integer,
            Date,
            Decimal,
            UserName,
            FileSize,
            Template
        };
    }
}

/*
 * String constants for attribute names and their literal values, such as yes/no flags and the
 * kinds admin, report, heading and button. Code that reads or writes these attributes can compare
 * against one shared spelling. Plain string equality on these values is exact and case-sensitive.
 */
using System.Collections.Generic;

namespace BrasaRio.Services.Constants
{
    static class Attributes
    {
        internal const string Type = "type";
        internal const string Global = "global";
        internal const string Name = "name";
        internal const string Proptype = "proptype";
        internal const string Xmlns = "xmlns";
        internal const string Source = "source";
        internal const string RetroApply = "RetroApply";
        internal const string Principal = "principal";
        internal const string Permission = "permission";
        internal const string Mandatory = "mandatory";
        internal const string Id = "id";
        internal const string Prompt = "prompt";
        internal const string Default = "default";
        internal const string Key ="key";
        internal const string Value = "value";

        internal const string Placeholder = "placeholder";
        internal const string Editable = "editable";
        internal const string Autorun = "autorun";
        internal const string Yes = "yes";
        internal const string No = "no";

        internal const string Admin = "admin";
        internal const string Report = "report";
        internal const string Heading = "heading";
        internal const string Button = "button";

        internal const string SourceParameterId = "source_parameter_id";
        internal const string SourceColumn = "source_column";

        /// <summary>
        /// Accepted spellings of a true flag are 'yes' and 'y'. List.Contains uses the default
        /// ordinal string comparer, so 'Yes' or 'Y' does not match.
        /// </summary>
        internal static readonly List<string> YesValues = new List<string>() {Yes, "y"};
    }
}

/*
 * Keywords and regex patterns for relative date expressions: a base keyword followed by optional
 * signed day or month offsets.
 */
using System.Text.RegularExpressions;

namespace BrasaRio.Services.Constants
{
    static class DefaultDates
    {
        internal const string Today = "today";
        internal const string Day = "day";
        internal const string Month = "month";
        internal const string BeginingOfWeek = "beginingOfWeek";
        internal const string BeginingOfMonth = "beginingOfMonth";
        internal const string BeginingOfYear = "beginingOfYear";

        /// <summary>
        /// Example 'today-7days': InitialDateRegex finds 'today', CalculationDateRegex finds
        /// '-7days', and NumberRegex extracts '-7'. The patterns are unanchored.
        /// </summary>
        internal static readonly Regex DateExpressionRegex = new Regex(@"(today|beginingOfWeek|beginingOfMonth|beginingOfYear){1}([+-]{1}\d+(day|month){1}s*)*");
        internal static readonly Regex InitialDateRegex = new Regex(@"(today|beginingOfWeek|beginingOfMonth|beginingOfYear){1}");
        internal static readonly Regex CalculationDateRegex = new Regex(@"[+-]{1}\d+(day|month){1}s*");
        internal static readonly Regex NumberRegex = new Regex(@"[+-]{1}\d+");
    }
}

/*
 * Converts between DateTime and the strings the server exchanges. Parsing is lenient first, then
 * falls back to the fixed format list in DateFormats.All. Output is UTC text ending in Z, or a
 * date-only string for report parameters. No parsing method lets an exception reach the caller:
 * failures give a zero-tick DateTime, false or null.
 */
using BrasaRio.WebDavClient.Constants;
using System;
using System.Globalization;

namespace BrasaRio.WebDavClient.Concrete.Converters
{
    public class DateConverter
    {
        public DateTime ToDateTime(
            object? value,
            object? defaultValue)
        {
            // The default is used only when value itself is null; "UTC" is then rewritten to "GMT"
            // before any parsing.
            var stringValue = value?.ToString() ?? defaultValue?.ToString();
            var stringValueString = stringValue?.Replace("UTC", "GMT");

            var result = new DateTime(0);
            try
            {
                // The culture-sensitive general parser goes first. The fixed formats are tried
                // only if it fails, with a trailing Z taken as UTC and anything else as local
                // time.
                if (DateTime.TryParse(stringValueString, out var singleParsed))
                    return singleParsed;
                if (!string.IsNullOrEmpty(stringValueString))
                    return DateTime.ParseExact(
                        stringValueString,
                        DateFormats.All,
                        CultureInfo.InvariantCulture,
                        stringValueString.EndsWith("Z") ? DateTimeStyles.AssumeUniversal : DateTimeStyles.AssumeLocal);
                // Reached only for null or empty input, which returns the zero-tick value instead
                // of throwing.
                return result;
            }
            catch (Exception)
            {
                //Datetime parsing gone wrong
                return result;
            }
        }

        public bool TryToDateTime(object? value, out DateTime result)
        {
            var stringValue = value?.ToString();
            var stringValueString = stringValue?.Replace("UTC", "GMT");
            if (!string.IsNullOrEmpty(stringValueString))
            {
                if (DateTime.TryParse(stringValueString, out var singleParsed))
                {
                    result = singleParsed;
                    return true;
                }

                // The conditional binds after the bitwise or, so AllowWhiteSpaces applies only on
                // the local-time branch, not when the string ends in Z.
                if (DateTime.TryParseExact(
                        stringValueString,
                        DateFormats.All,
                        CultureInfo.InvariantCulture,
                        stringValueString.EndsWith("Z") ? DateTimeStyles.AssumeUniversal : DateTimeStyles.AssumeLocal | DateTimeStyles.AllowWhiteSpaces,
                        out var multipleParsed))
                {
                    result = multipleParsed;
                    return true;
                }
            }
            result = new DateTime(0);
            return false;
        }

        public string GetNowPropertyValue() => ConvertToString(DateTime.UtcNow);

        /// <summary>
        /// Local and Unspecified kinds are shifted to UTC first so the trailing Z holds; seconds
        /// are kept and fractions dropped.
        /// </summary>
        public string ConvertToString(DateTime dateTime) =>
            dateTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);

        public string ConvertToStringAsReportParameter(DateTime dateTime) =>
            dateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        /// <summary>
        /// Accepts only the exact yyyy-MM-dd shape that ConvertToStringAsReportParameter writes;
        /// anything else, null included, gives null.
        /// </summary>
        public DateTime? ToDatTimeReportParameter(string dateTime)
        {
            if (DateTime.TryParseExact(
                dateTime,
                new[] { "yyyy-MM-dd" },
                CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal,
                out var parsedDateTime))
            {
                return parsedDateTime;
            }
            return null;
        }
    }
}

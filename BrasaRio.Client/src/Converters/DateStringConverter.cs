/*
 * Formats dates for display in two ways. DateStringConverter gives a single DateTime either
 * relative local wording or a GMT timestamp, depending on the user's date-format preference.
 * DateFormatConverter is a multi-binding converter. It renders a date as digits joined by dashes
 * and parses edited text back into a local DateTime. Both read the preference from
 * PreferencesHelper each time they convert, so a change to it applies at the next binding update.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using BrasaRio.Client.Helpers;


namespace BrasaRio.Client.Converters
{
    using BrasaRio.Client.Core.Models.Tags;
    using BrasaRio.Services.Models.Preferences;

    public class DateStringConverter : IValueConverter
    {
        private static ColumnValueConverter converter;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null source gives a null target, so the bound element shows nothing.
            if (value == null)
            {
                return null;
            }

            return ConvertDateTime(value);
        }

        private object ConvertDateTime(object value)
        {
            if (value is DateTime dateTime)
            {
                // Only Local gets relative wording; every other preference falls
                // through to the GMT form.
                if (PreferencesHelper.PreferredDateFormatValue == DateFormatType.Local)
                {
                    // The comparisons use the machine's local calendar day. A value from earlier
                    // today gets "Today", and one from the day before gets "Yesterday". The
                    // 12-hour "h:mm tt" pattern yields, for example, "Today, 2:05 PM".
                    if (dateTime.Date == DateTime.Today)
                    {
                        return "Today, " + dateTime.ToString("h:mm tt");
                    }

                    if (dateTime.Date == DateTime.Today.AddDays(-1))
                    {
                        return "Yesterday, " + dateTime.ToString("h:mm tt");
                    }

                    return dateTime.ToString("MMMM d, yyyy h:mm tt");
                }

                // Example: a local 14:05 value on a UTC+2 machine prints as 12:05:00 with a GMT
                // suffix. The HH pattern is 24-hour.
                return dateTime.ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss") + " GMT";
            }

            // Values that are not DateTime, such as strings, pass through unchanged.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported, because writing back throws.
            throw new NotImplementedException();
        }
    }

    public class DateFormatConverter : IMultiValueConverter
    {
        private const string InternationalFormat  = "yyyy-MM-dd";


        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
           
            // A missing date shows as an empty string rather than a formatted default.
            if (values[0] == null)
            {
                return string.Empty;
            }
            DateTime datetime;
            switch (values[0])
            {
                case DateTime dateTimeValue:
                    datetime = dateTimeValue;
                    break;
                default:
                    // Binding.DoNothing leaves the target's current text as it is when the first
                    // value is not a DateTime.
                    return System.Windows.Data.Binding.DoNothing;
            }

            // The second binding value must be a boolean. When it is true, or the preference is
            // Raw, the format is year-month-day. Otherwise the culture's short pattern is used
            // with its separator swapped for dashes; for example, "M/d/yyyy" becomes "M-d-yyyy".
            var format = (bool)values[1] || PreferencesHelper.PreferredDateFormatValue == DateFormatType.Raw
                             ? InternationalFormat
                             : CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern
                                      .Replace(CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator, "-");
            return datetime.ToString(format);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            try
            {
                // Text is parsed with the current culture and marked Local. It returns to the
                // first bound source only.
                return new object[1] { DateTime.SpecifyKind(DateTime.Parse(value as string), DateTimeKind.Local) };
            }
            catch (System.FormatException)
            {
                // Unparseable text yields an array holding one null, which clears the first
                // source.
                return new object[1];
            }
        }
    }
}

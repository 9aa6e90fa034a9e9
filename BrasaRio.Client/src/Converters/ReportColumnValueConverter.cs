/*
 * Formats one report cell value for display, picking the treatment from the column type passed as
 * the converter parameter. Dates become relative "Today"/"Yesterday" text or a long date. Booleans
 * become cross or check marks. Other types pass through unchanged. Null input yields null before
 * the column type is looked at. As a markup extension, ProvideValue hands back the instance
 * itself.
 */
namespace BrasaRio.Client.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Markup;

    using BrasaRio.Client.Core.Models.Reports;

    public class ReportColumnValueConverter : MarkupExtension, IValueConverter
    {
        private ReportColumnValueConverter converter;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            
            // A missing parameter is treated as Text, so the value is returned as is.
            var columnType = (ReportGridColumnType)(parameter ?? ReportGridColumnType.Text);
            switch (columnType)
            {
                case ReportGridColumnType.Text:
                case ReportGridColumnType.Integer:
                case ReportGridColumnType.Image:
                    return value;
                case ReportGridColumnType.Date:
                    return ConvertDateTime(value);
                case ReportGridColumnType.Boolean:
                    // Non-bool values in a checkbox column show as an empty cell. The leading
                    // spaces indent the mark within the cell.
                    if (value is bool val)
                    {
                        if (!val)
                        {
                            return "   ✘";
                        }

                        return "   ✓";
                    }
                    else
                    {
                        return null;
                    }
                // Column types not listed above pass the value through unchanged, the same as
                // Text.
                default:
                    return value;
            }
        }
        /// <summary>
        /// ConvertBack throws, so any binding using this converter must stay one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private object ConvertDateTime(object value)
        {
            if (value is DateTime dateTime)
            {
                // Relative wording is always used here, regardless of the date format preference.
                if (dateTime.Date == DateTime.Today)
                {
                    return "Today, " + dateTime.ToString("h:mm tt");
                }

                // Example: at 09:00 on the 10th, a value from 23:30 on the 9th shows as
                // "Yesterday, 11:30 PM", with the current culture's AM/PM designator.
                if (dateTime.Date == DateTime.Today.AddDays(-1))
                {
                    return "Yesterday, " + dateTime.ToString("h:mm tt");
                }

                // Dates before yesterday, and any date after today, fall through to the full
                // month-name form.
                return dateTime.ToString("MMMM d, yyyy h:mm tt");
            }

            // A non-DateTime value in a Date column is returned as it came.
            return value;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The first call stores this instance, and every later call returns that stored
            // instance.
            return converter ?? (converter = this);
        }
    }
}

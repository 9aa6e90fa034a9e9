/*
 * Formats a column's cell value by tag type: dates become relative or GMT text, file sizes become
 * scaled byte units, and other types pass through unchanged. The tag type comes from a
 * DetailsTreeItem when no parameter is given, or from a TagType parameter applied to the raw
 * value. Every markup use shares one instance, and ConvertBack is unsupported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Helpers;
using BrasaRio.Services.Models.Preferences;
using BrasaRio.Services.Models.Tags;

namespace BrasaRio.Client.Converters
{
    public class ColumnValueConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// First instance provided through markup; later uses reuse it.
        /// </summary>
        private static ColumnValueConverter converter;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            object source;
            TagType dataType;

            // A tree item carries its own type and value; when a parameter is present it takes
            // precedence and the whole value is formatted.
            if (parameter == null && value is DetailsTreeItem richTreeItem)
            {
                dataType = richTreeItem.Type;
                source = richTreeItem.Value;
            }
            else
            {
                // Unboxing cast: without a tree item the parameter must be a TagType, or this
                // throws.
                dataType = (TagType)parameter;
                source = value;
            }

            if (source != null)
            {
                switch (dataType)
                {
                    case TagType.String:
                    case TagType.Integer:
                    case TagType.UserName:
                        return source;
                    case TagType.Date:
                        return ConvertDateTime(source);
                    case TagType.Decimal:
                        return source;
                    case TagType.FileSize:
                        return ConvertFileSize(source);
                    default:
                        return source;
                }
            }

            return null;
        }

        /// <summary>
        /// Local format shows "Today, 3:05 PM" or "Yesterday, ..." relative to local date,
        /// otherwise "March 4, 2024 3:05 PM". Other formats convert to UTC with a GMT suffix.
        /// </summary>
        private object ConvertDateTime(object value)
        {
            if (value is DateTime dateTime)
            {
                if (PreferencesHelper.PreferredDateFormatValue == DateFormatType.Local)
                {
                    // The value's own date is compared with local today without converting it
                    // first.
                    if (dateTime.Date == DateTime.Today)
                    {
                        return "Today, " + dateTime.ToString("h:mm tt");
                    }
                    else if (dateTime.Date == DateTime.Today.AddDays(-1))
                    {
                        return "Yesterday, " + dateTime.ToString("h:mm tt");
                    }
                    else
                    {
                        return dateTime.ToString("MMMM d, yyyy h:mm tt");
                    }
                }
                else
                {
                    // "HH" is a 24-hour clock, so 15:00 shows as 15:00:00.
                    return dateTime.ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss") + " GMT";
                }
            }

            // Values that are not DateTime are returned unchanged.
            return value;
        }

        private object ConvertFileSize(object value)
        {
            // Int and long sizes are formatted; other types pass through unchanged.
            if (value is int || value is long)
            {
                long length = System.Convert.ToInt64(value);
                string[] suffix = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };
                // Zero is handled first because the logarithm of zero is negative infinity; it
                // yields "0B", without the space used for other sizes.
                if (length == 0)
                {
                    return "0" + suffix[0];
                }

                long bytes = Math.Abs(length);
                // The power of 1024 picks the unit: for 1536 bytes, log base 1024 is about 1.06,
                // so magnitude 1 selects KB.
                int magnitude = System.Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
                // For 1536 bytes this is 1536 / 1024 = 1.5, rounded to one decimal.
                double adjustedSize = Math.Round(bytes / Math.Pow(1024, magnitude), 1);

                // The sign is restored after scaling the absolute size, so -1536 gives "-1.5 KB".
                return (Math.Sign(length) * adjustedSize) + " " + suffix[magnitude];
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Every XAML use returns the first instance, so all columns share it.
            return converter ?? (converter = this);
        }
    }
}

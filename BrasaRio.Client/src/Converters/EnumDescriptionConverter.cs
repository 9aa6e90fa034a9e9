/*
 * Shows an enum value as the text of the DescriptionAttribute on its field, falling back to the
 * member name.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;

namespace BrasaRio.Client.Converters;

public class EnumDescriptionConverter : IValueConverter
{
    #region Implementation of IValueConverter

    private string GetEnumDescription(Enum enumObj)
    {
        // Only the first custom attribute is inspected: a field with no attributes yields its
        // name, and a field whose first attribute is not a DescriptionAttribute yields null.
        object[] attrs = enumObj.GetType().GetField(enumObj.ToString()).GetCustomAttributes(false);
        if (attrs.Length == 0)
        {
            return enumObj.ToString();
        }

        return (attrs[0] as DescriptionAttribute)?.Description;
    }

    object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Null or an empty text form returns an empty string before the enum cast.
        if (string.IsNullOrEmpty(value?.ToString()))
        {
            return string.Empty;
        }

        Enum myEnum = (Enum)value;
        string description = GetEnumDescription(myEnum);
        return description;
    }

    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return string.Empty;
    }


    #endregion
} // End of Class EnumDescriptionConverter : IValueConverter

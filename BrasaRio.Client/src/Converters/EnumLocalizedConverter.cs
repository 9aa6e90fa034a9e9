/*
 * Turns an enum value into display text taken from the ClientTerms resources. The lookup key is
 * "Enum_", the enum type name, "_" and the member name. A member without attributes shows its raw
 * name. A member with attributes but no resource text shows as its name wrapped in double
 * brackets. For example, an attributed member Red of enum Color looks up "Enum_Color_Red".
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Windows.Data;

using BrasaRio.Localizations.Properties.Client;

namespace BrasaRio.Client.Converters
{
    public class EnumLocalizedConverter : IValueConverter
    {
        private string GetEnumDescription(Enum enumObj)
        {
            FieldInfo fieldInfo = enumObj.GetType().GetField(enumObj.ToString());

            var attribArray = fieldInfo.GetCustomAttributes(false);

            if (attribArray.Length == 0)
            {
                return enumObj.ToString();
            }

            var res = new ResourceManager(typeof(ClientTerms));

            string str = res.GetString("Enum_" + fieldInfo.FieldType.Name + "_" + enumObj.ToString());
            if (!string.IsNullOrWhiteSpace(str))
            {
                return str;
            }

            return "[[" + enumObj.ToString() + "]]";
        }


        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null values, and values whose text is empty, become an empty string before the cast
            // to Enum.
            if (string.IsNullOrEmpty(value?.ToString()))
            {
                return string.Empty;
            }

            var aEnum = (Enum)value;
            return GetEnumDescription(aEnum);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Writing back returns an empty string instead of an enum value.
            return string.Empty;
        }
    }
}

/*
 * Binds radio buttons to an enum: Convert is true when the value equals the parameter, and
 * checking writes the parameter back.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace BrasaRio.Client.Converters
{
    public class EnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value yields null rather than false.
            return value?.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.Equals(true) ? parameter : Binding.DoNothing;
        }
    }
}

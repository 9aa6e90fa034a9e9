/*
 * Supplies the selectable options for a picklist tag: the allowed values of its type definition,
 * or null when the tag or its definition is missing or the tag is not a picklist.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using BrasaRio.Services.Abstracts.Tags;

namespace BrasaRio.Client.Converters
{
    public class PickListValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-ITag value makes this cast throw; null reaches the null result.
            var oTag = (ITag)value;
            if (oTag?.TypeDefinition != null && oTag.TypeDefinition.IsPicklist)
            {
                // Only values marked Allow are offered, copied into a new list.
                return oTag.TypeDefinition.Values.Where(v => v.Allow).ToList();
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

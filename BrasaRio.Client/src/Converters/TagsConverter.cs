/*
 * Returns a tag value: the first tag of a ListViewItemElement, or the tag in a TagValue list whose
 * Id matches the parameter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using BrasaRio.Client.Core.Models;

namespace BrasaRio.Client.Converters;

public class TagsConverter : IValueConverter
{
    #region Implementation of IValueConverter

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (parameter is null)
        {
            // Without a parameter, the value must be a ListViewItemElement with at least one tag.
            return (value as ListViewItemElement).Tags[0].Value;
        }

        // Returns null when the value is not a TagValue list or when no Id matches the parameter's
        // text.
        return ((value as List<Services.Models.Tags.TagValue>)?.FirstOrDefault(t => t.Id == parameter.ToString()))
            ?.Value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    #endregion
} // End of Class TagsConverter : IValueConverter

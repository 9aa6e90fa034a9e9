/*
 * Decides whether one search-value editor is visible for a tag row. The parameter names the editor
 * being asked about, and the tag's type definition decides which editor should show. The picklist
 * check runs first, so a picklist of user names gets the picklist editor.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Models.Tags;

namespace BrasaRio.Client.Converters
{
    /// <summary>
    /// Parameter "picklist" or "users" picks the specialised editor; no parameter is the default
    /// editor, visible only for other tag types.
    /// </summary>
    public class SearchOperatorVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var search = value as ITag;

            // Picklist
            if (search != null && search.TypeDefinition.IsPicklist)
            {
                // Returns Hidden rather than Collapsed, so the editors that are not shown still
                // keep their layout space.
                return (parameter != null ? parameter.ToString() : null) == "picklist" ? Visibility.Visible : Visibility.Hidden;
            }

            // Users
            if (search?.TypeDefinition.Type == TagType.UserName)
            {
                return (parameter != null ? parameter.ToString() : null) == "users" ? Visibility.Visible : Visibility.Hidden;
            }

            // A null value or a non-tag value also ends here, so only the default editor shows.
            return parameter != null ? Visibility.Hidden : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

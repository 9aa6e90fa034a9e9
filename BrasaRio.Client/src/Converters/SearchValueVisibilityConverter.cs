/*
 * Decides which search value editor is shown for a tag search condition. The converter parameter
 * names the editor ("date", "picklist", "units"), and a null parameter means the default editor.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using BrasaRio.Services.Models.Search;

namespace BrasaRio.Client.Converters
{
    public class SearchValueVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is TagSearchCondition search)
            {
                if (search is DateSearchCondition dateSearch)
                {
                    // Date conditions show only the "date" editor, and only for Exactly, Before or
                    // After; other operators fall through to the final rule.
                    if ((parameter != null ? parameter.ToString() : null) != "date")
                    {
                        return Visibility.Hidden;
                    }
                    if (dateSearch.Operator == DateSearchOperator.Exactly
                        || dateSearch.Operator == DateSearchOperator.Before
                        || dateSearch.Operator == DateSearchOperator.After)
                    {
                        return Visibility.Visible;
                    }
                }
                if (search is PicklistSearchCondition)
                {
                    // Cast to string: a non-string parameter throws here.
                    return (string)parameter == "picklist" ? Visibility.Visible : Visibility.Hidden;
                }
                if (search is FileSizeSearchCondition)
                {
                    // File size conditions show both the units editor and the default editor.
                    return (string)parameter == "units" ? Visibility.Visible : parameter == null ? Visibility.Visible : Visibility.Hidden;
                }
                if (search is UserSearchCondition)
                {
                    // User conditions hide every editor, the default one included.
                    return Visibility.Hidden;
                }
            }
            // Fallback: the default editor shows and named ones hide. A date condition with any
            // other operator arrives here with "date" and so is hidden.
            return parameter == null ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Write-back is ignored.
            return Binding.DoNothing;
        }
    }
}

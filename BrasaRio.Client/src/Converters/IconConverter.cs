/*
 * Picks an image for binding: named parameters yield fixed icons, a ListViewItem with any other
 * parameter yields its checked-out icon, and with no parameter the icon is chosen by the item's
 * type. ProvideValue hands out one shared instance.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Helpers;
using BrasaRio.Services.Models.Administration.Templates;

namespace BrasaRio.Client.Converters;

public class IconConverter : MarkupExtension, IValueConverter
{
    private static IconConverter converter;

    #region Implementation of IValueConverter

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A non-null parameter never reaches the type-based icons below.
        if (parameter is not null)
        {
            if (parameter is string parameterValue)
            {
                if (parameterValue.Equals("Folder"))
                {
                    return IconExtractor.BoldFolder();
                }

                if (parameterValue.Equals("Star"))
                {
                    return IconExtractor.BoldStar();
                }

                if (parameterValue.Equals("Monitor"))
                {
                    return IconExtractor.BoldMonitor();
                }

                if (parameterValue.Equals("File"))
                {
                    return IconExtractor.DrawFile();
                }
            }

            // Also reached with a string parameter that matches none of the four names, and with
            // any non-string parameter.
            if (value is Services.Models.ListViewItem listViewItemChecked)
            {
                return IconExtractor.CheckedOutIcon(listViewItemChecked);
            }
        }
        else
        {
            if (value is Services.Models.ListViewItem listViewItem)
            {
                return IconExtractor.ConvertIcon(listViewItem);
            }

            if (value is TemplateItem templateItem)
            {
                return IconExtractor.ConvertIcon(templateItem);
            }

            if (value is DetailsTreeItem treeItem)
            {
                // Tree items that are not attachments fall through to the blank image.
                if (treeItem.IsAttachment)
                {
                    return IconExtractor.ConvertIcon(treeItem);
                }
            }
        }

        // Every unmatched case returns an empty BitmapImage instead of null.
        return new BitmapImage();
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        return converter ?? (converter = this);
    }

    #endregion
} // End of Class IconConverter : MarkupExtension, IValueConverter

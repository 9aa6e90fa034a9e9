/*
 * Holds two unrelated converters. StringImageSourceConverter treats the bound value's text as a
 * relative URI and caches one BitmapImage per distinct string for each converter instance.
 * SortIndicatorConverter decides whether a header's sort arrow is visible. The arrow shows when
 * the header's tag matches the sorted column's display name and the arrow's direction parameter
 * matches the column's sort direction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using BrasaRio.Client.Core.Models.Tags;

namespace BrasaRio.Client.Converters
{
    public class StringImageSourceConverter : IValueConverter
    {
        private Dictionary<string, ImageSource> cachedImages;


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                // The cache is created lazily on the first non-null value, so an instance that
                // only ever sees nulls allocates nothing.
                if (cachedImages == null)
                {
                    cachedImages = new Dictionary<string, ImageSource>();
                }
                if (cachedImages.ContainsKey(value.ToString()))
                {
                    return cachedImages[value.ToString()];
                }
                // The cache key is the value's ToString text, so equal strings share one image
                // object.
                var imageSource = new BitmapImage(new Uri(value.ToString(), UriKind.Relative));
                cachedImages.Add(value.ToString(), imageSource);
                return imageSource;
            }

            // A null value gives no image.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class SortIndicatorConverter : IMultiValueConverter
        {
            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            {
                // The first value is the header's tag and the second is the currently sorted
                // column. The parameter "1" marks the ascending arrow and "2" marks the descending
                // arrow.
                string displayTag = values[0] as string;
                ColumnSortable column = values[1] as ColumnSortable;
                string direction = parameter as string;

                // For example, with column "Name" sorted ascending, the "Name" header's "1" arrow
                // is visible and its "2" arrow is collapsed. When both tag and column are null,
                // the names match, but the null-column checks keep both arrows collapsed.
                if ((displayTag == column?.DisplayName) && 
                    (column != null) && 
                    (column.SortDirection == System.ComponentModel.ListSortDirection.Ascending) &&
                    (direction == "1"))
                {
                    return System.Windows.Visibility.Visible;
                }
                if ((displayTag == column?.DisplayName) &&           
                    (column?.SortDirection == System.ComponentModel.ListSortDirection.Descending) &&
                    (direction == "2"))
                {
                    return System.Windows.Visibility.Visible;
                }
                // Every other combination hides the arrow, including any other parameter text.
                return System.Windows.Visibility.Collapsed;
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }
    }

/*
 * Multi-value converter that draws a green check or a red exclamation icon beside a tag's value.
 * Convert checks the value text against the tag type: it must be present, and for integer, file
 * size and decimal tags it must also parse. The exclamation appears only when the data is invalid
 * and the third binding asks for it. Each of the two icon images is built once from Material icon
 * geometry and cached per instance, and ProvideValue returns one shared instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Markup;
using BrasaRio.Services.Models.Tags;
using MahApps.Metro.IconPacks;

namespace BrasaRio.Client.Converters
{
    public class TagCheckExclamationConverter : MarkupExtension, IMultiValueConverter
    {
        private static TagCheckExclamationConverter converter;
        private Dictionary<string, ImageSource> cachedImages;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var validData = true;
            var tagValue = string.Empty;
            // A null value counts as empty text.
            if (values[0] != null)
            {
                tagValue = values[0].ToString();
            }
            // values[1] must be a TagType and values[2] a bool; these unboxing casts throw
            // otherwise.
            var tag = (TagType)values[1];
            var toShow = (bool)values[2];
            switch (tag)
            {
                case TagType.String:
                case TagType.UserName:
                    validData = !string.IsNullOrEmpty(tagValue);
                    break;
                case TagType.Integer:
                case TagType.FileSize:
                    validData = !string.IsNullOrEmpty(tagValue);
                    if (validData)
                    {
                        // File sizes are also parsed as int, so "3000000000" fails and shows the
                        // exclamation.
                        validData = int.TryParse(tagValue, out _);
                    }
                    break;
                case TagType.Decimal:
                    validData = !string.IsNullOrEmpty(tagValue);
                    if (validData)
                    {
                        validData = decimal.TryParse(tagValue, out _);
                    }
                    break;
                case TagType.Date:
                    // Dates only need to be non-empty; the text is not parsed.
                    validData = !string.IsNullOrEmpty(tagValue);
                    break;
            }
            // Types not listed stay valid; when toShow is false the check is always shown.
            return GetImage(validData || !toShow);
        }

        private ImageSource GetImage(bool resultValidation)
        {
            var kind = resultValidation ? PackIconMaterialKind.CheckBold : PackIconMaterialKind.ExclamationThick;
            // The cache is keyed by icon name, so it holds at most two images.
            if (cachedImages.ContainsKey(kind.ToString()))
            {
                return cachedImages[kind.ToString()];
            }
            var valid = ColorConverter.ConvertFromString("#008831");
            var invalid = ColorConverter.ConvertFromString("#B95847");
            var validBrush = valid != null ? new SolidColorBrush((Color)valid) : null;
            var invalidBrush = invalid != null ? new SolidColorBrush((Color)invalid) : null;
            var foreground = resultValidation ? validBrush : invalidBrush;
            // The same brush fills the path and draws a 0.25 outline around it.
            var item = CreateImageSource(kind, foreground, 0.25);
            cachedImages.Add(kind.ToString(), item);
            return item;
        }

        protected ImageSource CreateImageSource(object value, Brush foregroundBrush, double penThickness)
        {
            var image = new PackIconMaterial { Kind = (PackIconMaterialKind)value };
            var drawing = new GeometryDrawing
            {
                Geometry = Geometry.Parse(image.Data),
                Brush = foregroundBrush,
                Pen = new Pen(foregroundBrush, penThickness)
            };
            var group = new DrawingGroup { Children = { drawing } };
            return new DrawingImage { Drawing = group };
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Splits the text on spaces; a non-string value makes the split throw.
            var splits = (value as string).Split(' ');
            return splits;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The cache must exist before Convert runs, so this converter works only when obtained
            // as a markup extension.
            cachedImages = new Dictionary<string, ImageSource>();
            return converter ?? (converter = this);
        }
    }
}

/*
 * Converts an image name from a report cell into an ImageSource. It loads the local copy of that
 * name under the reports image folder, as reported by IFileSystemHelper.LocalName. ProvideValue
 * must run before Convert. It resolves the helper from the Autofac container and creates the
 * cache, and it replaces the cache each time it runs. Loaded images are kept per converter
 * instance and keyed by exact name.
 */
namespace BrasaRio.Client.Converters
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    using Autofac;

    using BrasaRio.Client.Code;
    using ServiceProviders = BrasaRio.Client.Code.ServiceProviders;
    using BrasaRio.Services.Abstracts;
    using BrasaRio.Services.Models;
    using BrasaRio.WebDavClient.Models;

    public class ReportImageConverter : MarkupExtension, IValueConverter
    {
        private ReportImageConverter converter;
        private IFileSystemHelper fileSystemHelper;
        private Dictionary<string, ImageSource> cachedImages;


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string imageName)
            {
                return GetImage(imageName);
            }

            // A non-string value yields an empty string, not an ImageSource.
            return string.Empty;

        }

        private ImageSource GetImage(string imageName)
        {
            // A cache hit returns the same BitmapImage, so repeated names in a report load the
            // file only once.
            if (cachedImages.ContainsKey(imageName))
            {
                return cachedImages[imageName];
            }

            // The single-argument Uri constructor needs an absolute URI, so LocalName must return
            // a full local path.
            var imageSource = new BitmapImage(new Uri(fileSystemHelper.LocalName(
                                                          new ObjectDescriptor
                                                          {
                                                              Path = new DavPath(
                                                                  $"/BrasaRioConfig/Reports/_Images/{imageName}")
                                                          })));
            cachedImages.Add(imageName, imageSource);
            return imageSource;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            fileSystemHelper = ServiceProviders.Container.Resolve<IFileSystemHelper>();
            // Recreating the cache here discards images loaded before a later ProvideValue call.
            cachedImages = new Dictionary<string, ImageSource>();
            return converter ?? (converter = this);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

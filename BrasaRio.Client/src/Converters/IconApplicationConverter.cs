/*
 * Supplies a shell icon image for a document item, chosen by its file extension and requested icon
 * size, and caches each image per size and extension. ProvideValue resolves the file-system
 * helper, prepares the cache and subscribes to connection changes, so the cache is cleared when a
 * connection reports a different images folder. Convert depends on that setup, because the cache
 * exists only after ProvideValue has run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Markup;
using Autofac;
using BrasaRio.Client.Code;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Helpers;
using BrasaRio.Services.Abstracts;

using ServiceProviders = BrasaRio.Client.Code.ServiceProviders;
namespace BrasaRio.Client.Converters
{
    public class IconApplicationConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Static, so every converter instance reads the helper resolved last.
        /// </summary>
        private static IFileSystemHelper fileSystemHelper;
        private static IconApplicationConverter converter;
        /// <summary>
        /// Images folder seen at the last cache reset; it starts null, so the first connection that
        /// reports a folder clears the cache.
        /// </summary>
        private string imagesFolder;
        private Dictionary<string, ImageSource> cachedImages;
        private Dictionary<string, ImageSource> cachedIcons;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is MasterDocumentItem masterDocumentItem)
            {
                return GetImage(masterDocumentItem);
            }
            // Non-item values yield an empty string rather than null.
            return "";
        }

        private ImageSource GetImage(MasterDocumentItem masterDocumentItem)
        {
            // A name without a dot has no extension and gives the key "1".
            // For "report.pdf" the key is "1.pdf".
            var dotIndex = masterDocumentItem.Name.LastIndexOf('.');
            var extension = "1" + (dotIndex >= 0 ? masterDocumentItem.Name.Substring(dotIndex) : "");
            // Sizes other than 16, 32, 64 and 256 fall back to the small icon.
            var size = IconExtractor.SMALL;
            switch (masterDocumentItem.IconSize)
            {
                case 16:
                    size = IconExtractor.SMALL;
                    break;
                case 32:
                    size = IconExtractor.LARGE;
                    break;
                case 64:
                    size = IconExtractor.EXTRALARGE;
                    break;
                case 256:
                    size = IconExtractor.JUMBO;
                    break;
            }
            // The key joins the size constant and the extension key, such as the size plus
            // "_1.pdf", so each size of one file type is cached separately.
            var cacheKey = size + "_" + extension;
            if (cachedImages.ContainsKey(cacheKey))
            {
                return cachedImages[cacheKey];
            }
            var imageSource = IconExtractor.GetImageSource(extension, size);
            cachedImages.Add(cacheKey, imageSource);
            return imageSource;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Runs for each XAML use: every call subscribes again and resets the cache of the instance
        /// being provided, then returns the shared first instance.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            fileSystemHelper = ServiceProviders.Container.Resolve<IFileSystemHelper>();
            ServiceProviders.Container.Resolve<IMessageHub>().Messages<ConnectionChanged>().Subscribe(e =>
            {
                if (e.IsConnected)
                {
                    if (fileSystemHelper?.ImagesDataFolder != imagesFolder)
                    {
                        imagesFolder = fileSystemHelper?.ImagesDataFolder;
                        cachedImages = new Dictionary<string, ImageSource>();
                    }
                }
            });
            cachedImages = new Dictionary<string, ImageSource>();
            return converter ?? (converter = this);
        }
    }
}

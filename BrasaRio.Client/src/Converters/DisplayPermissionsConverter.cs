/*
 * Builds the item list for a permission picker from enum members, each paired with its
 * GetDisplayName text. Select returns a deferred sequence of anonymous objects, so the names are
 * produced when the binding enumerates it, and XAML must reach Permission, Name and IsChildValue
 * by property name.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Helpers;
using BrasaRio.Services.Models.Permissions;

namespace BrasaRio.Client.Converters
{
    /// <summary>
    /// Parameter "display" yields DisplayPermission entries with an IsChildValue flag; any other
    /// parameter yields DefaultPermission entries. The incoming value is ignored.
    /// </summary>
    public class DisplayPermissionsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null parameter, or any parameter that does not equal the string "display", falls
            // through to the DefaultPermission list.
            if (parameter != null && parameter.Equals("display"))
            {
                // Only ReadOnly and ReadWrite get IsChildValue true; every other member gets
                // false.
                return Enum.GetValues(typeof(DisplayPermission)).Cast<DisplayPermission>().Select(permission =>
                new
                {
                    Permission = permission,
                    Name = permission.GetDisplayName(),
                    IsChildValue = permission == DisplayPermission.ReadOnly || permission == DisplayPermission.ReadWrite
                });
            }
            return Enum.GetValues(typeof(DefaultPermission)).Cast<DefaultPermission>().Select(permission =>
                new
                {
                    Permission = permission,
                    Name = permission.GetDisplayName()
                });
        }

        /// <summary>
        /// Throws, so bindings using this converter must stay one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

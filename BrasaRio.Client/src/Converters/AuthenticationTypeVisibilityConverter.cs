/*
 * Turns an AuthenticationType plus a field name, passed as the converter parameter, into a
 * Visibility so a sign-in form can drop fields per type; it converts one way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Converters
{
    /// <summary>
    /// Hides sign-in fields by parameter name: ActiveDirectory and OKTA hide "password" and
    /// "code"; MultiFactor hides only "code"; other types show everything.
    /// </summary>
    public class AuthenticationTypeVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {   
            // Unboxing cast: a null or non-AuthenticationType value throws here instead of
            // reaching the default case.
            var type = (AuthenticationType)value;
            // Names match exactly and case-sensitively, so "Password" would stay visible.
            var valueName = parameter != null ? parameter.ToString() : null;
            switch (type)
            {
                case AuthenticationType.ActiveDirectory:
                case AuthenticationType.OKTA:
                  // Collapsed also frees the field's layout space, unlike Hidden.
                  return valueName == "password" || valueName == "code" ? Visibility.Collapsed : Visibility.Visible;
                case AuthenticationType.MultiFactor:
                    return valueName == "code" ? Visibility.Collapsed : Visibility.Visible;
                case AuthenticationType.Digest:
                    return Visibility.Visible;
                default:
                    return Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Write-back throws, so bindings using this converter must be one-way.
            throw new NotImplementedException();
        }
    }
}

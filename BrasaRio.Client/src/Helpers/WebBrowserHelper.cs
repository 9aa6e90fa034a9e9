/*
 * Lets a WebBrowser's address be bound through the attached Url property. Each change converts the
 * string to a Uri, switches on script-error suppression and sets Source. Elements other than
 * WebBrowser ignore the property.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using DependencyObject = System.Windows.DependencyObject;

namespace BrasaRio.Client.Helpers
{
    internal class WebBrowserHelper
    {
        public static readonly DependencyProperty
            UrlProperty = DependencyProperty.RegisterAttached("Url", typeof(string), typeof(WebBrowserHelper),
                new PropertyMetadata((d, e) => OnUrlChanged(d, e)));

        public static string GetUrl(DependencyObject dependencyObject)
        {
            return (string)dependencyObject.GetValue(UrlProperty);
        }

        public static void SetUrl(DependencyObject dependencyObject, string url)
        {
            dependencyObject.SetValue(UrlProperty, url);
        }

        private static void OnUrlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is WebBrowser webBrowser))
                return;

            Uri uri = null;
            if (e.NewValue is string newuri)
                uri = string.IsNullOrWhiteSpace(newuri) ? null : new Uri(newuri);
            else if (e.NewValue is Uri) uri = (Uri)e.NewValue;
            TrySetSuppressScriptErrors(webBrowser, true);
            webBrowser.Source = uri;
        }

        private static bool TrySetSuppressScriptErrors(WebBrowser webBrowser, bool value)
        {
            // Reaches the control's private COM browser object by reflection and sets its Silent
            // property through late binding. Returns false with no change when the field does not
            // exist or is not yet set.
            var fiComWebBrowser = typeof(WebBrowser).GetField("_axIWebBrowser2",
                BindingFlags.Instance | BindingFlags.NonPublic);
            if (fiComWebBrowser == null)
                return false;

            var objComWebBrowser = fiComWebBrowser.GetValue(webBrowser);
            if (objComWebBrowser == null)
                return false;

            objComWebBrowser.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, objComWebBrowser,
                new object[] { value });

            return true;
        }
    }
}

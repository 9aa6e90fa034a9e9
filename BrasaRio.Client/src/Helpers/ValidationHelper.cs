/*
 * Attaches an IsValid flag, true by default, to any element. The accessors take object and cast
 * it, so a non-DependencyObject argument throws InvalidCastException.
 */
using System.Windows;

namespace BrasaRio.Client.Helpers
{
    public static class ValidationHelper
    {
        public static readonly DependencyProperty IsValidProperty =
            DependencyProperty.RegisterAttached("IsValid", typeof(bool), typeof(ValidationHelper), new PropertyMetadata(true));

        public static void SetIsValid(object dp, bool value)
        {
            ((DependencyObject)dp).SetValue(IsValidProperty, value);
        }

        public static bool GetIsValid(object dp)
        {
            return (bool)((DependencyObject)dp).GetValue(IsValidProperty);
        }
    }
}

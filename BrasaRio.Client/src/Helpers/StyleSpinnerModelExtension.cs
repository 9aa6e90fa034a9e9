/*
 * Attaches a SpinnerViewModel to any element, for example through a style. The default is one
 * SpinnerViewModel created at registration, so every element without its own value shares that
 * single instance.
 */
using System.Windows;
using BrasaRio.Client.Core.Concrete.Components.Tab;

namespace BrasaRio.Client.Helpers
{
    public class StyleSpinnerModelExtension
    {
        public static readonly DependencyProperty SpinnerModelProperty =
            DependencyProperty.RegisterAttached("SpinnerModel", typeof(SpinnerViewModel),
                typeof(StyleSpinnerModelExtension), new PropertyMetadata(new SpinnerViewModel()));

        public static void SetSpinnerModel(DependencyObject element, SpinnerViewModel value)
        {
            element.SetValue(SpinnerModelProperty, value);
        }

        public static SpinnerViewModel GetSpinnerModel(DependencyObject element)
        {
            return (SpinnerViewModel)element.GetValue(SpinnerModelProperty);
        }
    }
}

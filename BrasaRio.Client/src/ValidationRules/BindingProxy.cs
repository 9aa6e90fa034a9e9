/*
 * A Freezable holding any object in Data, so it can sit in XAML resources, inherit a DataContext,
 * and expose it to bindings outside the visual tree.
 */
using System.Windows;

namespace BrasaRio.Client.ValidationRules
{
    public class BindingProxy : Freezable
    {
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new PropertyMetadata(null));

        /// <summary>
        /// Freezable requires this factory for cloning and freezing; it must return the same
        /// concrete type.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        public object Data
        {
            get => GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }
    }
}

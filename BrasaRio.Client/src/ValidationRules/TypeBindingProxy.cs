/*
 * A Freezable proxy like BindingProxy, whose Data holds any object for bindings.
 */
using System.Windows;

namespace BrasaRio.Client.ValidationRules
{
    public class TypeBindingProxy : Freezable
    {
        /// <summary>
        /// The default is a boxed int 0, not null, so unbound Data reads as 0.
        /// </summary>
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(TypeBindingProxy), new PropertyMetadata(0));

        protected override Freezable CreateInstanceCore()
        {
            return new TypeBindingProxy();
        }

        public object Data
        {
            get => GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }
    }
}

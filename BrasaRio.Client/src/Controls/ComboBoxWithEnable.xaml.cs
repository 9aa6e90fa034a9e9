/*
 * A combo box that binds each generated item container's IsEnabled to an Allow property on its
 * item, so items whose Allow is false show as disabled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BrasaRio.Client.Controls
{
    public class ComboBoxWithEnable : ComboBox
    {
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            if (element is ComboBoxItem comboBoxItem)
            {
                var isEnabledBinding = new Binding
                {
                    Path = new PropertyPath("Allow")
                };

                // The binding names no source, so it resolves against the container's DataContext,
                // which WPF sets to the item.
                comboBoxItem.SetBinding(IsEnabledProperty, isEnabledBinding);
            }

            base.PrepareContainerForItemOverride(element, item);
        }
    }
}

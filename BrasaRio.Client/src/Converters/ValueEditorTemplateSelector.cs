/*
 * Chooses the editor template for a tag value from its flags, in priority order: pick list, then
 * date, then multiline text, then single-line text. Templates are found with FindResource from the
 * container. Null is returned when the container is not a FrameworkElement or the item is not an
 * ObjectTagValue.
 */
namespace BrasaRio.Client.Converters
{
    using System.Windows;
    using System.Windows.Controls;

    using BrasaRio.Client.Core.Models.Tags;

    public class ValueEditorTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (container is FrameworkElement element)
            {
                if (item is ObjectTagValue descriptor)
                {
                    if (descriptor.IsPickList)
                    {
                        return element.FindResource("PickListTemplate") as DataTemplate;
                    }

                    if (descriptor.IsDate)
                    {
                        return element.FindResource("DateTemplate") as DataTemplate;
                    }

                    // Multiline is honored only for text fields. A multiline flag on any other
                    // kind falls through to the single-line text template.
                    if (descriptor.IsTextField && descriptor.IsMultiline)
                    {
                        return element.FindResource("MultilineTextTemplate") as DataTemplate;
                    }

                    return element.FindResource("TextTemplate") as DataTemplate;
                }
            }

            return null;
        }

    }
}

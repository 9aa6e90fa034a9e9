/*
 * Picks the editor template for a report parameter. A pick list is chosen when possible values
 * exist; otherwise a date or text editor is chosen by the parameter's type. Templates are found
 * with FindResource starting from the container. Null is returned for a non-element container or a
 * non-parameter item.
 */
namespace BrasaRio.Client.Converters
{
    using BrasaRio.Client.Core.Models.Reports;
    using BrasaRio.Services.Models.Tags;

    using System.Windows;
    using System.Windows.Controls;

    public class ReportParameterTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (container is FrameworkElement element)
            {
                if (item is ReportParameter parameter)
                {
                    var list = parameter.PossibleValues;
                    // A non-empty value list wins over the date type, so a date parameter with
                    // choices gets a pick list.
                    if (list != null && list.Count > 0)
                    {
                        return element.FindResource("PickListTemplate") as DataTemplate;
                    }

                    return parameter.Type == TagType.Date
                               ? element.FindResource("DateTemplate") as DataTemplate
                               : element.FindResource("TextTemplate") as DataTemplate;
                }
            }

            return null;
        }
    }
}

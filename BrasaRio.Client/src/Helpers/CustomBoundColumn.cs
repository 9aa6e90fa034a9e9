/*
 * Defines a DataGrid column that renders each cell as a ContentControl whose template is looked up
 * by resource key, with its content bound to the row's data item. Editing reuses the display
 * element, so the column has no separate edit mode.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BrasaRio.Client.Helpers
{
    public  class CustomBoundColumn : DataGridBoundColumn
    {
        public string TemplateName { get; set; }
        public string HeaderTemplateName { get; set; }
        public string ColumnId { get; set; }
        
        public bool WidthMeasureFinished { get; set; }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            Binding binding;
            // The column's Binding must be a plain Binding or the cast throws. Its path and
            // converter are copied, but Source is pinned to the row item.
            if (Binding != null)
            {
                var bind = (Binding)Binding;
                 binding = new Binding(bind.Path.Path)
                {
                    Converter = bind.Converter,
                    ConverterParameter = bind.ConverterParameter,
                    Source = dataItem
                };
            }
            else
            {
                binding = new Binding { Source = dataItem };
            }
            
            var contentControl = new ContentControl();
            // FindResource searches upward from the cell and throws if the key is not found.
            contentControl.ContentTemplate = (DataTemplate)cell.FindResource(TemplateName);
            contentControl.SetBinding(ContentControl.ContentProperty, binding);

            if (!string.IsNullOrEmpty(HeaderTemplateName)) 
                HeaderTemplate = (DataTemplate)cell.FindResource(HeaderTemplateName);

            return contentControl;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            return GenerateElement(cell, dataItem);
        }
    }
}

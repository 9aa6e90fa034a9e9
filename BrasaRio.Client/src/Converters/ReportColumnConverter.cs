/*
 * Builds the column set of a report DataGrid from a collection of report column descriptions. Each
 * column binds by position to the row's Values indexer. Link columns use the hyperlink template
 * and bind the raw value. Every other column routes its value through ReportColumnValueConverter,
 * with the column type as the parameter, and uses the image or main template. As a
 * MarkupExtension, the converter can be written inline in XAML, and ProvideValue hands back this
 * instance.
 */
namespace BrasaRio.Client.Converters
{
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Markup;

    using BrasaRio.Client.Core.Models.Reports;
    using BrasaRio.Client.Helpers;

    public class ReportColumnConverter : MarkupExtension, IValueConverter
    {
        private ReportColumnConverter converter;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than an ObservableCollection of report columns, including null,
            // produces an empty column collection.
            var reportColumns = value as ObservableCollection<ReportGridColumn>;
            var returnValue = new ObservableCollection<DataGridColumn>();            
            if (reportColumns != null)
            {
                // The loop index ties each column to the matching position in a row's values. For
                // example, the third description binds "Values[2]", so row values must follow
                // column order.
                for (int i = 0; i < reportColumns.Count; ++i)
                {
                    var column = reportColumns[i];
                    // Link columns skip the value converter and receive the raw value.
                    if (column.Type == ReportGridColumnType.Link)
                    {
                        returnValue.Add(new CustomBoundColumn
                        {
                            TemplateName = "HyperLinkColumnTemplate",
                            Header = column.Name,
                            Binding = new Binding($"Values[{i}]")
                        });
                    }
                    else
                    {
                        var binding = new Binding($"Values[{i}]")
                        {
                            Converter = new ReportColumnValueConverter(),
                            ConverterParameter = column.Type,
                        };
                        returnValue.Add(new CustomBoundColumn
                        {
                            Header = column.Name,
                            Binding = binding,
                            TemplateName =  column.Type == ReportGridColumnType.Image ? "ImageColumnTemplate" :  "MainColumnTemplate",
                            ColumnId = column.Name,
                        });
                    }
                }
            }
            // With more than ten columns, every column sizes to its content. With ten or fewer,
            // the columns keep the width CustomBoundColumn gives them.
            if (returnValue.Count > 10)
            {
                foreach (var column in returnValue)
                {
                    column.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                }
            }
            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The field is only ever set to this, so every call returns this same instance.
            return converter ?? (converter = this);
        }
    }
}

/*
 * Turns an ObservableCollection of ColumnSortable into DataGrid columns for binding. With the
 * "VersionHistory" parameter it builds a fixed timeline column followed by one bound column per
 * entry. Otherwise the first entry becomes a tree column, a fixed 30-wide context-menu column is
 * inserted second, saved widths are loaded asynchronously and every column's ActualWidth is
 * watched. When a column with a restored width changes, the next mouse-up on its grid saves all
 * widths. ProvideValue returns one shared static instance, so columnWidthChanging is shared by
 * every grid that uses this extension.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using Autofac;
using BrasaRio.Client.Code;
using BrasaRio.Client.Core.Models.Tags;
using BrasaRio.Client.Helpers;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models.Tags;

using ServiceProviders = BrasaRio.Client.Code.ServiceProviders;
namespace BrasaRio.Client.Converters;

public class DataGridColumnsConverter : MarkupExtension, IValueConverter
{
    private static DataGridColumnsConverter converter;
    private static IUiPreferencesService preferencesService;
    /// <summary>
    /// Set when a column with a restored width changes size, and cleared on the next mouse-up after
    /// the widths are saved.
    /// </summary>
    private bool columnWidthChanging;

    #region Implementation of IValueConverter

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A null value or any other type yields an empty column collection.
        ObservableCollection<ColumnSortable> columns = value as ObservableCollection<ColumnSortable>;
        ObservableCollection<DataGridColumn> columnCollection = new();
        if (columns != null)
        {
            if (parameter as string == "VersionHistory")
            {
                columnCollection.Add(new CustomBoundColumn { TemplateName = "TimeLineColumnTemplate", HeaderTemplateName = "TimeLineHeaderColumnTemplate", CanUserResize = false });
                for (int i = 0; i < columns.Count; i++)
                {
                    ColumnSortable column = columns[i];
                    // The index i selects the Tags entry, so each row's Tags must be in the same
                    // order as the columns.
                    Binding binding = new(string.Format("Tags[{0}].Value", i)) { Converter = new ColumnValueConverter(), ConverterParameter = column.Type };
                    columnCollection.Add(new CustomBoundColumn { Header = column.DisplayName, Binding = binding, TemplateName = "MainColumnTemplate", HeaderTemplateName = "HeaderColumnTemplate", ColumnId = column.Id, MinWidth = 75 });
                }

                return columnCollection;
            }

            for (int i = 0; i < columns.Count; i++)
            {
                ColumnSortable column = columns[i];
                if (i == 0)
                {
                    columnCollection.Add(new CustomBoundColumn { Header = column.DisplayName, HeaderTemplateName = "HeaderColumnTemplate", TemplateName = "TreeColumnTemplate", ColumnId = column.Id, MinWidth = 75 });
                }
                else
                {
                    Binding binding = new(string.Format("Tags[{0}].Value", i)) { Converter = new ColumnValueConverter(), ConverterParameter = column.Type };
                    // Example with three entries: index 0 is the tree column, index 1 uses
                    // HeaderColumnTemplate and index 2 uses LastHeaderColumnTemplate; after the
                    // insert below, the order is tree, context menu, then the two bound columns.
                    columnCollection.Add(new CustomBoundColumn { Header = column.DisplayName, Binding = binding, HeaderTemplateName = i == columns.Count - 1 ? "LastHeaderColumnTemplate" : "HeaderColumnTemplate", TemplateName = "MainColumnTemplate", ColumnId = column.Id, MinWidth = 75 });
                }
            }

            // This needs at least one entry, since inserting at index 1 into an empty collection
            // throws.
            columnCollection.Insert(1, new CustomBoundColumn { TemplateName = "ContextMenuColumnTemplate", HeaderTemplateName = "HeaderContextMenuColumnTemplate", MinWidth = 30, Width = 30, CanUserResize = false });
            // Fire-and-forget async: the columns are returned with default widths, and saved
            // widths are applied when loading completes.
            SetColumnsWidths(columnCollection);
            
            DependencyPropertyDescriptor dependencyPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DataGridColumn));
            foreach (DataGridColumn column in columnCollection)
            {
                dependencyPropertyDescriptor.AddValueChanged(column, ColumnWidthPropertyChanged);
            }
        }

        return columnCollection;
    }

    private async void SetColumnsWidths(IReadOnlyCollection<DataGridColumn> columnCollection)
    {
        // -1 marks "no saved width"; ColumnIds must be unique, or ToDictionary throws.
        Dictionary<string, double> columnIdsAndWidths = columnCollection.OfType<CustomBoundColumn>().Where(c => c.ColumnId != null)
            .ToDictionary(c => c.ColumnId, _ => -1D);
        Dictionary<string, double> newWidths = await preferencesService.LoadColumns(columnIdsAndWidths);

        foreach (DataGridColumn dataGridColumn in columnCollection)
        {
            CustomBoundColumn column = dataGridColumn as CustomBoundColumn;
            // Only columns that get a stored width are flagged WidthMeasureFinished, so only those
            // trigger saving later.
            if (column is { ColumnId: not null } && newWidths[column.ColumnId] != -1)
            {
                dataGridColumn.Width = newWidths[column.ColumnId];
                column.WidthMeasureFinished = true;
            }
        }
    }

    private void ColumnWidthPropertyChanged(object sender, EventArgs e)
    {
        CustomBoundColumn column = sender as CustomBoundColumn;
        if (column is { WidthMeasureFinished: true })
        {
            columnWidthChanging = true;
            
            Type type = column.GetType();
            // DataGridOwner is non-public and is read through reflection; the result is null when
            // the property is absent or the column has no grid.
            DataGrid dataGridOwner = type.GetProperty("DataGridOwner", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(column, null) as DataGrid;
            if (dataGridOwner != null)
            {
                // A handler is added on every width change, but the first mouse-up clears the
                // flag, so later calls do not save again.
                Mouse.AddPreviewMouseUpHandler(dataGridOwner, BaseDataGrid_MouseLeftButtonUp);
            }
        }
    }

    private void BaseDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (columnWidthChanging)
        {
            columnWidthChanging = false;
            DataGrid dataGrid = sender as DataGrid;
            if (dataGrid != null)
            {
                // Maps each identified column's ActualWidth by ColumnId; columns without an id,
                // such as the context-menu column, are left out.
                var t = dataGrid.Columns.Where(c => (c as CustomBoundColumn)?.ColumnId != null).ToDictionary(c => (c as CustomBoundColumn)?.ColumnId, c => c.ActualWidth);
                
                preferencesService.SaveColumns(t);
            }
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Columns are never converted back into the source collection.
        return Binding.DoNothing;
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        // The static service is re-resolved from the container each time the extension is used in
        // markup.
        preferencesService = ServiceProviders.Container.Resolve<IUiPreferencesService>();
        // The first instance is kept and reused everywhere.
        return converter ?? (converter = this);
    }

    #endregion

} // End of Class DataGridColumnsConverter : MarkupExtension, IValueConverter

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace BrasaRio.Client.Helpers
{
    /// <summary>
    /// Fills a DataGrid's Columns, which cannot be bound, from a bound collection of columns (what
    /// DataGridColumnsConverter and ReportColumnConverter return). Each new collection replaces
    /// the grid's columns.
    /// </summary>
    public static class DataGridColumnsHelper
    {
        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.RegisterAttached("Columns",
            typeof(IEnumerable<DataGridColumn>), typeof(DataGridColumnsHelper), new PropertyMetadata(null, OnColumnsChanged));

        public static IEnumerable<DataGridColumn> GetColumns(DependencyObject obj)
        {
            return (IEnumerable<DataGridColumn>)obj.GetValue(ColumnsProperty);
        }

        public static void SetColumns(DependencyObject obj, IEnumerable<DataGridColumn> value)
        {
            obj.SetValue(ColumnsProperty, value);
        }

        private static void OnColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is DataGrid grid)
            {
                grid.Columns.Clear();
                if (e.NewValue is IEnumerable<DataGridColumn> columns)
                    foreach (var column in columns)
                        grid.Columns.Add(column);
            }
        }
    }
}

/*
 * Sets up drag and drop on treeGrid and turns its column widths into star widths once data has
 * been laid out. Each target update attaches a LayoutUpdated handler that converts every
 * unmeasured, non-absolute CustomBoundColumn to a star width matching its current share and then
 * detaches itself.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BrasaRio.Client.Helpers;
using BrasaRio.Client.Helpers.DragDropFramework;
using BrasaRio.Client.Helpers.DragDropFrameworkData;

namespace BrasaRio.Client.Components.Tab
{
    public partial class ListViewView
    {
        public ListViewView()
        {
            InitializeComponent();
            // Rows drag out under "PersistentObject"; rows of any list and files from Explorer drop in.
            DragDropHelper.AddDataProvider(treeGrid, new TreeGridDataProvider<DataGrid, DataGridRow>("PersistentObject"));
            DragDropHelper.AddDataConsumer(treeGrid, new TreeGridDataConsumer<DataGrid, DataGridRow>(new[] { "PersistentObject", DataFormats.FileDrop }));
        }

        private void TreeGrid_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Gives the grid keyboard focus before its context menu opens.
            treeGrid.Focus();
        }

        private void UIElement_OnDragEnter(object sender, DragEventArgs e)
        {
            // Entering and leaving both set Move as the allowed effect.
            e.Effects = DragDropEffects.Move;
        }

        private void UIElement_OnDragLeave(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.Move;
        }

        private void TreeGrid_OnLayoutUpdated(object sender, EventArgs e)
        {
            // With no columns or zero width yet, the handler stays attached and retries on the
            // next layout pass.
            if (treeGrid.Columns.Count > 0 && treeGrid.ActualWidth > 0)
            {
                // For example, a column 150 wide in a 600-wide grid becomes 25*, so the columns
                // keep their current ratio.
                foreach (var c in treeGrid.Columns.OfType<CustomBoundColumn>())
                    if (!c.Width.IsAbsolute && !c.WidthMeasureFinished)
                    {
                        // The following ensures that all columns are proportionally sized.
                        c.Width = new DataGridLength(
                            (100 * c.ActualWidth) / treeGrid.ActualWidth,
                            DataGridLengthUnitType.Star);
                        // The flag stops a later pass from converting the same column again.
                        c.WidthMeasureFinished = true;
                    }

                // Detaching here makes the conversion run once per target update.
                treeGrid.LayoutUpdated -= TreeGrid_OnLayoutUpdated;
            }
        }

        private void TreeGrid_OnTargetUpdated(object sender, DataTransferEventArgs e)
        {
            // Removing the handler first keeps at most one subscription, however often the target
            // updates.
            treeGrid.LayoutUpdated -= TreeGrid_OnLayoutUpdated;
            treeGrid.LayoutUpdated += TreeGrid_OnLayoutUpdated;
        }
    }
}

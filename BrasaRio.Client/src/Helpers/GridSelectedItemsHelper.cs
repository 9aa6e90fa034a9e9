/*
 * Keeps a DataGrid scrolled to the single item held in a bound list of selected items. Setting the
 * attached SelectedItemsBound property records the list in a static list-to-grid map and
 * subscribes to the list's changes. When the list holds exactly one element, that element becomes
 * the grid's SelectedItem and the grid's ScrollViewer is moved so the row is in view. A
 * ScrollChanged handler, hooked when the property is set and again on each grid resize, repeats
 * the scroll when the viewport height changes. The offset arithmetic treats one unit of
 * VerticalOffset as one row.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using BrasaRio.Client.Core.Models;
using System.Windows;
using System.Windows.Controls;
using BrasaRio.Client.Helpers.DragDropFramework;

namespace BrasaRio.Client.Helpers
{
    public class GridSelectedItemsHelper
    {
        public static DependencyProperty SelectedItemsBoundProperty = DependencyProperty.RegisterAttached("SelectedItemsBound", typeof(IList), typeof(GridSelectedItemsHelper), new PropertyMetadata(OnSelectedItemsBoundChanged));

        /// <summary>
        /// Shared by all grids. A list maps to the grid it was registered with, and the entry is
        /// removed only when that grid's property changes away from the list.
        /// </summary>
        private static readonly Dictionary<object, DataGrid> GridsList = new Dictionary<object, DataGrid>();

        public static void SetSelectedItemsBound(DependencyObject obj, IList value)
        {
            obj?.SetValue(SelectedItemsBoundProperty, value);
        }

        public static IList GetSelectedItemsBound(DependencyObject obj)
        {
            return (IList)obj?.GetValue(SelectedItemsBoundProperty);
        }

        private static void OnSelectedItemsBoundChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is DataGrid grid)
            {
                // Removing before adding keeps a single subscription when the property is set
                // repeatedly; removing a handler that was never added does nothing.
                grid.SizeChanged -= Grid_SizeChanged;
                grid.SizeChanged += Grid_SizeChanged;
                var scrollviwer = Utilities.GetScrollViewer(grid);
                if (scrollviwer != null)
                {
                    scrollviwer.ScrollChanged -= Scroll_ScrollChanged;
                    scrollviwer.ScrollChanged += Scroll_ScrollChanged;
                }

                // The old list is removed from the map and unsubscribed, so later changes to it no
                // longer move this grid.
                if (e.OldValue is INotifyCollectionChanged oldValue)
                {
                    if (GridsList.ContainsKey(oldValue))
                        GridsList.Remove(oldValue);
                    oldValue.CollectionChanged -= GridSelectionChanged;
                }

                if (e.NewValue is INotifyCollectionChanged newValue)
                {
                    // If the list is already mapped, the existing grid entry is kept.
                    if (!GridsList.ContainsKey(newValue))
                        GridsList.Add(newValue, grid);
                    newValue.CollectionChanged += GridSelectionChanged;
                }
            }
        }

        /// <summary>
        /// Reacts only when ViewportHeightChange is non-zero, so a change of offset alone does
        /// nothing. Example: itemIndex 50, offset 10, viewport 20 rows. Since 50 &gt; 30, the
        /// offset becomes 50 - 20 + 1 = 31, which shows the row as the last visible one.
        /// </summary>
        private static void Scroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // only when actually scrolled
            if (System.Math.Abs(e.ViewportHeightChange) > 0)
            {
                var scrollViewer = sender as ScrollViewer;
                if (scrollViewer != null)
                {
                    var grid = Utilities.FindParentControlExcludingMe<DataGrid>(scrollViewer);
                    if (grid != null && grid.SelectedItems.Count == 1)
                    {
                        // Re-applies the single selection as the grid's SelectedItem before the
                        // visibility check.
                        grid.SelectedItem = grid.SelectedItems[0];
                        int itemIndex = grid.Items.IndexOf(grid.SelectedItems[0]);
                        if (grid.Columns.Count > 0)
                        {
                            // checks whether the selected item is visible.
                            if (scrollViewer.VerticalOffset >= itemIndex ||
                                itemIndex > scrollViewer.VerticalOffset + scrollViewer.ViewportHeight)
                            {
                                // scrolling up.
                                if (scrollViewer.VerticalOffset >= itemIndex)
                                {
                                    // scrolls to next partial item.
                                    scrollViewer.ScrollToVerticalOffset(
                                        itemIndex - scrollViewer.ViewportHeight + 1);
                                }
                                else
                                {
                                    // scrolling down.
                                    // scrolls to next partial item.
                                    scrollViewer.ScrollToVerticalOffset(itemIndex - scrollViewer.ViewportHeight + 1);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// If no ScrollViewer was found when the property was set, each size change tries again to
        /// hook it. Removing before adding keeps one subscription across repeated resizes.
        /// </summary>
        private static void Grid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var sv = Utilities.GetScrollViewer((DataGrid)sender);
            if (sv != null)
            {
                sv.ScrollChanged -= Scroll_ScrollChanged;
                sv.ScrollChanged += Scroll_ScrollChanged;
            }
        }

        /// <summary>
        /// Handles only lists of type ObservableCollection&lt;ListViewItemElement&gt; that are
        /// registered in GridsList, and only when exactly one item is selected. Empty or multiple
        /// selections leave the grid as it is.
        /// </summary>
        private static void GridSelectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var sel = sender as ObservableCollection<ListViewItemElement>;
            if (sel != null)
            {
                if (GridsList.ContainsKey(sender))
                {
                    if (sel.Count == 1)
                    {
                        var g = GridsList[sender];
                        g.SelectedItem = sel[0];
                        var scrollViewer = Utilities.GetScrollViewer(g);
                        int itemIndex = g.Items.IndexOf(sel[0]);
                        // Upward, the row is placed at the top: with offset 40 and itemIndex 30,
                        // the grid scrolls to 30. Downward, the row is placed at the bottom: with
                        // offset 0, viewport 20 and itemIndex 25, since 25 >= 20, it scrolls to 25
                        // - 20 + 1 = 6.
                        if (scrollViewer != null && g.Columns.Count > 0)
                        {
                            // checks whether the selected item is visible.
                            if (scrollViewer.VerticalOffset >= itemIndex ||
                                itemIndex >= scrollViewer.VerticalOffset + scrollViewer.ViewportHeight)
                            {
                                // scrolling up.
                                if (scrollViewer.VerticalOffset >= itemIndex)
                                {
                                    // scrolls to next partial item.
                                    scrollViewer.ScrollToVerticalOffset(itemIndex);
                                }
                                else
                                {
                                    // scrolling down.
                                    // scrolls to next partial item.
                                    scrollViewer.ScrollToVerticalOffset(
                                        itemIndex - scrollViewer.ViewportHeight + 1);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}

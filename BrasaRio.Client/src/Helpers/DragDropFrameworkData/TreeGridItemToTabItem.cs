/*
 * Accepts list-item drags over tab headers and, on drop, attaches a move/copy context menu to the
 * target tab. Enter, over and drop all go through DragOverOrDrop. It takes the dragged items and
 * the source tab id from a JSON stream, a ListViewViewModelDrag object, or the
 * TreeGridDataProvider that began the drag. HandleDragNDrop then finds the tab under the pointer,
 * refuses the tab of the items' own folder, selects the tab while hovering, and builds the menu
 * only on drop.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using BrasaRio.Client.Code;
using BrasaRio.Client.Components.Shell;
using BrasaRio.Client.Components.Tab;
using BrasaRio.Client.Controls;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Concrete.Components.Tab.LeftBar;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Helpers.DragDropFramework;
using BrasaRio.Localizations.Properties.Client;
using Newtonsoft.Json;
using MenuItem = System.Windows.Controls.MenuItem;

namespace BrasaRio.Client.Helpers.DragDropFrameworkData
{
    /// <summary>
    /// IDataConsumer that listens for list item drag drop data dropped onto a tab.
    /// </summary>
    /// <typeparam name="TSourceContainer">Container Type</typeparam>
    /// <typeparam name="TSourceObject">Source Object</typeparam>
    public class TreeGridItemToTabItem<TSourceContainer, TSourceObject> : DataConsumerBase
        where TSourceContainer : UIElement
        where TSourceObject : UIElement
    {
        #region Construction
        public TreeGridItemToTabItem(string[] dataFormats) : base(dataFormats)
        {            

        }
        #endregion
        
        #region Public Methods
        public override DataConsumerActions DataConsumerActions => DataConsumerActions.DragEnter |
                                                                   DataConsumerActions.DragOver |
                                                                   DataConsumerActions.Drop;
        
        public override void DropTarget_DragEnter(object sender, DragEventArgs e)
        {
            DragOverOrDrop(false, e);            
        }

        public override void DropTarget_DragOver(object sender, DragEventArgs e)
        {
            DragOverOrDrop(false, e);
        }

        public override void DropTarget_Drop(object sender, DragEventArgs e)
        {
            DragOverOrDrop(true, e);
        }

        /// <summary>
        /// bDrop is false for enter and over, which only set feedback and select the hovered tab.
        /// It is true for drop.
        /// </summary>
        private void DragOverOrDrop(bool bDrop, DragEventArgs e)
        {
            var data = GetData(e);

            // A stream payload that does not deserialize to ListViewViewModelDrag returns without
            // touching Effects or Handled.
            if (data is MemoryStream stream)
            {
                // The stream is decoded as UTF-8 before it is deserialized.
                if (JsonConvert.DeserializeObject(Encoding.UTF8.GetString(stream.ToArray()),
                        typeof(ListViewViewModelDrag)) is ListViewViewModelDrag serializedData)
                {
                    HandleDragNDrop(bDrop, e, serializedData.TabId, serializedData.SelectedItems);
                    return;
                }

                return;
            }

            if (data is ListViewViewModelDrag dragModel)
            {
                // HandleDragNDrop overwrites the Effects set here, for both accepted and refused
                // targets.
                e.Effects = DragDropEffects.Move;
                e.Handled = true;

                HandleDragNDrop(bDrop, e, dragModel.TabId, dragModel.SelectedItems);
                return;
            }


            if (data is TreeGridDataProvider<TSourceContainer, TSourceObject> provider)
            {
                // The provider carries the source data grid, whose view model supplies the tab id
                // and the current selection.
                var sourceContext = (provider.SourceContainer as DataGrid)?.DataContext as ListViewViewModel;
                if (sourceContext is not null)
                    HandleDragNDrop(bDrop, e, sourceContext.TabId, sourceContext.SelectedItems);
            }
        }

        private void HandleDragNDrop(bool bDrop, DragEventArgs e, Guid tabId,
            ObservableCollection<ListViewItemElement> selectedItems)
        {
            // The tab control is found from the routed event's source, and the tab item from the
            // deepest element under the pointer.
            TabControl tabControl = Utilities.FindParentControlIncludingMe<TabControl>(e.Source as DependencyObject);
            var dropTarget = Utilities.FindParentControlIncludingMe<TabItem>(e.OriginalSource as DependencyObject);
            // Example: items whose parent path is /Docs, hovered over a tab whose path is /docs,
            // are refused with DragDropEffects.None, because IsParentOf compares paths without
            // regard to case.
            if (dropTarget is not null && !IsParentOf(selectedItems, dropTarget))
            {
                // Selecting the hovered tab makes its content the tab control's SelectedContent,
                // which supplies the list view read on drop.
                dropTarget.IsSelected = true;
                if (bDrop)
                {
                    dropTarget.ContextMenu = new ContextMenu { IsOpen = true };

                    var listView = (tabControl.SelectedContent as TabAdapterViewModel)?.ListView;

                    // The move entry is disabled if any dragged item is checked out, while copy
                    // stays enabled.
                    bool isCheckedOutFlag = selectedItems.Any(i => i.IsCheckedOut);

                    // Only the move payload records the source tab id. Both payloads use the
                    // selected tab's root path as destination and a list copy of the items.
                    dropTarget.ContextMenu.Items.Add(new MenuItem
                    {
                        Header = ClientTerms.DropContextMenu_Move,
                        IsEnabled = !isCheckedOutFlag,
                        Command = listView?.MoveCommand,
                        CommandParameter = new TreeDragDropMoveData
                        {
                            Destination = listView?.RootPath,
                            SourceTabId = tabId,
                            Items = selectedItems.ToList()
                        }
                    });
                    dropTarget.ContextMenu.Items.Add(new MenuItem
                    {
                        Header = ClientTerms.DropContextMenu_Copy,
                        Command = listView?.CopyCommand,
                        CommandParameter = new TreeDragDropMoveData
                        {
                            Destination = listView?.RootPath,
                            Items = selectedItems.ToList()
                        }
                    });
                    dropTarget.ContextMenu.Items.Add(new MenuItem
                    {
                        Header = ClientTerms.Common_Button_Cancel, Command = new RelayCommand(o => { dropTarget.ContextMenu.IsOpen = false; })
                    });

                    // The menu left on the tab is the one built by CreateContextMenuForMainList
                    // from the selected tab's list view, the source tab id, the dragged items and
                    // the root path.
                    dropTarget.ContextMenu = CreateContextMenuForMainList(listView, tabId, selectedItems, listView?.RootPath);
                }

                e.Effects = DragDropEffects.Move;
                e.Handled = true;
            }
            else
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Returns true when at least one dragged item's parent path equals the target tab's path,
        /// ignoring case. A tab without a TabAdapterViewModel always gives false.
        /// </summary>
        private bool IsParentOf(ObservableCollection<ListViewItemElement> sourceContextSelectedItems, TabItem dropTarget)
        {
            var context = dropTarget.DataContext as TabAdapterViewModel;

            foreach (var item in sourceContextSelectedItems)
                if (context is not null &&
                    string.Equals(item.Parent.Path.ToString(), context.TabPath, StringComparison.InvariantCultureIgnoreCase))
                    return true;

            return false;
        }
        #endregion
    }
}

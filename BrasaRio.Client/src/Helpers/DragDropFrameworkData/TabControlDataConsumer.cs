/*
 * Reorders the tabs of a single TabControl by dragging one tab header onto another, reading the
 * dragged tab from the matching TabControlDataProvider. DragEnter and DragOver only set the cursor
 * effect, while Drop moves the tab's content object inside the bound ItemsSource list. When the
 * control's DataContext is MainViewModel, the new positions are then copied into the opened-tab
 * records by TabId and saved. Drags from another control, or drags that are not over a tab, get
 * the None effect.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BrasaRio.Client.Components.Main;
using BrasaRio.Client.Components.Tab;
using BrasaRio.Client.Helpers.DragDropFramework;

namespace BrasaRio.Client.Helpers.DragDropFrameworkData
{
    /// <summary>
    /// Basic implementation of the DataConsumer base that consumes TabItems from a TabControl
    /// </summary>
    public class TabControlDataConsumer<TContainer, TObject> : DataConsumerBase
    where TContainer:TabControl
    where TObject:TabItem
    {
        #region Constructor
        public TabControlDataConsumer(string[] dataFormats)
            : base(dataFormats)
        {
        }
        #endregion
        #region Inherited Property Override
        public override DataConsumerActions DataConsumerActions
        {
            get { return DataConsumerActions.DragEnter
                    | DataConsumerActions.DragOver
                    | DataConsumerActions.Drop; }
        }
        #endregion
        #region Inherited Method Overrides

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
        /// Performs the logic of Drag Over and Drop since they are so similar in operation
        /// </summary>
        /// <param name="bDrop"></param>
        /// <param name="e"></param>
        private void DragOverOrDrop(bool bDrop, DragEventArgs e)
        {
            // Any drag whose data is not the provider type matching these generic arguments is
            // ignored and its event is left unhandled.
            TabControlDataProvider<TContainer, TObject> dataProvider =
                GetData(e) as TabControlDataProvider<TContainer, TObject>;
            if (dataProvider == null)
            {
                return;
            }
            TContainer dragSource = dataProvider.SourceContainer as TContainer;
            TObject sourceObject = dataProvider.SourceObject as TObject;
            // The container comes from e.Source and the tab from e.OriginalSource, the innermost
            // element under the pointer, which is walked up to its enclosing TabItem.
            TContainer dropTarget = Utilities.FindParentControlIncludingMe<TContainer>(e.Source as DependencyObject);
            TObject dropTargetTabItem = Utilities.FindParentControlIncludingMe<TObject>(e.OriginalSource as DependencyObject);
            // Only a drag inside the same TabControl and over a tab is accepted, so tabs cannot
            // move between controls.
            if (object.Equals(dragSource, dropTarget) && dropTargetTabItem != null)
            {
                if ((dropTarget.ItemsSource as IList) is { } sourceList)
                {
                    // The index is nullable because the source's ItemsSource may not be an IList;
                    // in that case the check below fails and nothing moves.
                    int? originalIndex = (dragSource.ItemsSource as IList)?.IndexOf(sourceObject.Content);
                    int targetIndex = sourceList.IndexOf(dropTargetTabItem.Content);
                    // Dropping a tab on itself leaves the list unchanged.
                    if (originalIndex != targetIndex && originalIndex is { } originalIndexValue )
                    {
                        bool execute = true;

                        // When the dragged tab is narrower than the target, the move happens only
                        // once the pointer is within the dragged tab's width of the target's far
                        // edge. Example: target 120 wide, dragged 80 wide, moving right: pos.X
                        // must exceed 40; moving left it must be under 80.
                        if (sourceObject.ActualWidth < dropTargetTabItem.ActualWidth)
                        {
                            var pos = e.GetPosition(dropTargetTabItem);
                            if (originalIndex < targetIndex)
                            {
                                execute = (pos.X > dropTargetTabItem.ActualWidth - sourceObject.ActualWidth);
                            }
                            else
                            {
                                execute = (pos.X < sourceObject.ActualWidth);
                            }
                        }

                        // The width check runs during DragOver too, but the list is changed only
                        // on Drop.
                        if (execute && bDrop)
                        {
                            // Moving left inserts first, which shifts the old entry one place
                            // right, hence the +1. Example: [A,B,C], drag C (2) onto A (0): insert
                            // gives [C,A,B,C], RemoveAt(3) gives [C,A,B].
                            if (targetIndex < originalIndexValue)
                            {
                                sourceList.Insert(targetIndex, sourceObject.Content);
                                sourceList.RemoveAt(originalIndexValue + 1);
                                sourceObject.IsSelected = true;
                            }
                            else
                            {
                                // Moving right removes first so the target index lands after the
                                // target tab. Example: [A,B,C], drag A (0) onto C (2): remove
                                // gives [B,C], insert at 2 gives [B,C,A].
                                object content = sourceObject.Content;
                                sourceList.RemoveAt(originalIndexValue);
                                sourceList.Insert(targetIndex, content);
                                sourceObject.IsSelected = true;
                            }

                            // Each list position is written to the opened-tab record with the same
                            // TabId before saving, so the stored order matches the list; entries
                            // that are not TabAdapterViewModel or have no matching record are
                            // skipped.
                            if (dropTarget.DataContext is MainViewModel main)
                            {
                                for (int i = 0; i < sourceList.Count; i++)
                                {
                                    var item = sourceList[i];
                                    if (item is TabAdapterViewModel tabItem)
                                    {
                                        var tab = main.OpenedTabs.FirstOrDefault(t => t.TabId == tabItem.TabViewModel.TabId);
                                        if (tab != null)
                                        {
                                            tab.Index = i;
                                        }
                                    }
                                }
                                main.SaveTabs();
                            }
                        }
                    }
                }
                // Link is reported for every same-control drag over a tab, even when the pointer
                // position did not qualify for a move.
                e.Effects = DragDropEffects.Link;
                e.Handled = true;
            }
            else
            {
                // Drags from another control or over empty header space are refused.
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
        }
        #endregion
    }
}

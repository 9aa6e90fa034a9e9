/*
 * Handles drops onto tree views for two kinds of drag. A ListViewViewModelDrag dropped on a tree
 * item runs the tab view model's MoveToTrash when the item's path contains /Trash/, or
 * AddFavourites on the tree named Favourites. A TreeViewIDataProvider drag between template trees
 * copies the dragged template onto the node under the pointer. Hovering expands collapsed nodes
 * once doExpand is true; a timer started in DragEnter sets that flag, and DragLeave clears it.
 */
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.InteropServices.ComTypes;
using Autofac;
using BrasaRio.Client.Code;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Concrete.Components.Tab.LeftBar;
using BrasaRio.Client.Core.Concrete.Dialogs;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Helpers.DragDropFramework;
using Newtonsoft.Json;
using DragEventArgs = System.Windows.DragEventArgs;
using ListViewItem = BrasaRio.Client.Core.Models.ListViewItem;
using System.Windows;
using System.Windows.Controls;
using BrasaRio.Client.Components.Shell;

namespace BrasaRio.Client.Helpers.DragDropFrameworkData;

public class TreeViewDataConsumer<TContainer, TObject> : DataConsumerBase
    where TContainer : TreeView
    where TObject : TreeViewItem
{
    #region Construction

    public TreeViewDataConsumer(string[] dataFormats) : base(dataFormats)
    {
        
    }
    #endregion
    #region Public Methods

    public override DataConsumerActions DataConsumerActions => DataConsumerActions.AllowDropMask;

    /// <summary>
    /// The delay is in ticks of 100 ns, so 6,000,000 ticks is 0.6 seconds of hovering before nodes
    /// may expand.
    /// </summary>
    private const int EXPAND_DELAY = 6_000_000;
    private IDisposable? timer;
    private bool doExpand;

    public override void DropTarget_DragEnter(object? sender, DragEventArgs e)
    {
        base.DropTarget_DragEnter(sender, e);
        // Arms the hover delay. When it elapses, the callback sets doExpand, which DragOver reads
        // later.
        this.timer = Observable.Timer(TimeSpan.FromTicks(EXPAND_DELAY)).Subscribe(_ => this.doExpand = true);
    }

    public override void DropTarget_DragOver(object? sender, DragEventArgs e)
    {
        DragOverOrDrop(false, sender, e);
    }

    public override void DropTarget_DragLeave(object? sender, DragEventArgs e)
    {
        // Cancels any pending delay and clears the flag, so a new entry must wait the full delay
        // again.
        this.timer?.Dispose();
        this.doExpand = false;
        // Leaves the event unhandled so it keeps routing to other listeners.
        e.Handled = false;
    }

    public override void DropTarget_Drop(object? sender, DragEventArgs e)
    {
        DragOverOrDrop(true, sender, e);
    }

    private async void DragOverOrDrop(bool b_drop, object? sender, DragEventArgs e)
    {
        var data = GetData(e);

        if (data is ListViewViewModelDrag dragData)
        {
            e.Effects = DragDropEffects.Move;
            e.Handled = true;

            var target = Utilities.FindParentControlIncludingMe<TreeView>(e.Source as DependencyObject);

            var source = Utilities.FindParentControlIncludingMe<TreeViewItem>(e.OriginalSource as DependencyObject);
            // Only elements inside a TreeViewItem accept the list drag. Anywhere else in the tree
            // shows DragDropEffects.None.
            if (source is not null)
            {
                if (b_drop)
                {
                    var context = target?.DataContext as BrasaRioTabViewModel;
                    if (source.DataContext is ListViewItem listViewItem)
                    {
                        // The trash check wins over the Favourites name: an item whose path
                        // contains /Trash/ triggers MoveToTrash whichever tree it sits in.
                        if (listViewItem.Path.ToString().Contains("/Trash/"))
                        {
                            context?.MoveToTrash.Execute(dragData?.SelectedItems);                           
                        }
                        else if (target?.Name == "Favourites")
                        {
                            context?.AddFavourites.Execute(dragData?.SelectedItems);
                        }
                    }
                    else if (target?.Name == "Favourites")
                    {
                        context?.AddFavourites.Execute(dragData?.SelectedItems);
                    }                          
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

        if (data is TreeViewIDataProvider<TContainer, TObject> provider)
        {
            var source = provider.SourceContainer as TContainer;
            var entity = provider.SourceObject as TObject;

            var target = Utilities.FindParentControlIncludingMe<TContainer>(e.Source as DependencyObject);
            object? context = (e.OriginalSource as FrameworkElement)?.DataContext;

            if (target is not null)
            {
                // The tree-to-tree case acts only when the source tree's DataContext is a
                // TemplateManagerViewModel. Other sources still get Move feedback, with no action
                // taken.
                if ((source as FrameworkElement)?.DataContext is TemplateManagerViewModel manager)
                {
                    if (b_drop)
                    {
                        // Copies the dragged node's TemplateTreeItem onto the TemplateTreeItem
                        // under the pointer. Either one is null when its element carries a
                        // different data context.
                        await manager.Copy(
                            (entity as FrameworkElement)?.DataContext as TemplateTreeItem,
                            context as TemplateTreeItem);
                    }
                    else
                    {
                        // Example: hovering a collapsed template node within 0.6 s of entering
                        // does nothing. After the timer fires, the next DragOver expands it.
                        if (context is TemplateTreeItem { IsExpanded: false } item && doExpand)
                            manager.ExpandCommand.Execute(item);
                    }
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
    }
    #endregion
}

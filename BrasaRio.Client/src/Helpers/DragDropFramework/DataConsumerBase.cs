/*
 * Base for drop targets that accept data in a fixed set of clipboard formats. It scrolls the
 * target when a drag enters near its top or bottom edge, pulls out the first payload that matches
 * an accepted format, and builds the move/copy context menu shown after items are dropped onto a
 * folder. DragOver, Drop and DragLeave throw unless a derived consumer overrides them. The format
 * list given to the constructor is the only state, and GetData is the only member that reads it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using BrasaRio.Client.Code;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Client;
using MenuItem = System.Windows.Controls.MenuItem;

namespace BrasaRio.Client.Helpers.DragDropFramework
{
    public abstract class DataConsumerBase : IDataConsumer
    {
        /// <summary>
        /// Accepted format names. GetData matches them against the source's formats by exact,
        /// case-sensitive string equality.
        /// </summary>
        private readonly string[] dataFormats;

        public abstract DataConsumerActions DataConsumerActions { get; }

        protected DataConsumerBase(string[] dataFormats)
        {
            this.dataFormats = dataFormats;
        }

        /// <summary>
        /// Scrolls the element's scroll viewer while the pointer is within 60 px of the element's
        /// top or bottom edge. It does nothing if the sender is not a FrameworkElement or has no
        /// scroll viewer.
        /// </summary>
        public virtual void DropTarget_DragEnter(object sender, DragEventArgs e)
        {
            if (!(sender is FrameworkElement frameworkElement))
            {
                return;
            }
 
            var scrollViewer = frameworkElement.GetScrollViewer();
            if (scrollViewer == null)
            {
                return;
            }
 
            var topMargin = 60;
            var dropPosition = e.GetPosition(frameworkElement).Y;
            // Tree views scroll 15 per event and other elements scroll 1. Example: with
            // ActualHeight 400, a pointer at Y 350 is past 340, so the offset grows by the step; a
            // pointer at Y 200 leaves the offset unchanged.
            double scrollVerticalSpeed = sender is TreeView ? 15 : 1;
            if (dropPosition < topMargin)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - scrollVerticalSpeed);
            }
            else if (dropPosition > frameworkElement.ActualHeight - topMargin)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + scrollVerticalSpeed);
            }
        }

        /// <summary>
        /// Any derived consumer that is wired to this event must override it. The same applies to
        /// Drop and DragLeave.
        /// </summary>
        public virtual void DropTarget_DragOver(object sender, DragEventArgs e)
        {
            throw new NotImplementedException("DragOver not implemented");
        }

        public virtual void DropTarget_Drop(object sender, DragEventArgs e)
        {
            throw new NotImplementedException("Drop not implemented");
        }

        public virtual void DropTarget_DragLeave(object sender, DragEventArgs e)
        {
            throw new NotImplementedException("DragLeave not implemented");
        }

        /// <summary>
        /// Walks the formats the drag source offers, in the source's order, and checks each against
        /// the accepted formats. The first match that is retrieved without error and is non-null is
        /// returned. Returns null when nothing matches.
        /// </summary>
        public virtual object GetData(DragEventArgs e)
        {
            object data = null;
 
            string[] formats = e.Data.GetFormats();
            foreach (var format in formats)
            {
                // Find compatible format
                foreach (var verifyFormat in dataFormats)
                {
                    if (format.Equals(verifyFormat))
                    {
                        // If retrieving a format throws, that format is skipped and the search
                        // goes on with the next candidate.
                        try
                        {
                            // Set data
                            data = e.Data.GetData(format);
                        }
                        catch
                        {
                            // Swallow
                        }
                    }
 
                    // Stop when data was found
                    if (data != null)
                    {
                        return data;
                    }
                }
            }
 
            return null;
        }

        /// <summary>
        /// Builds the drop menu for items dropped onto destinationFolder and opens it at once
        /// through IsOpen in the initializer. Move is disabled when any item is checked out. When
        /// any item has a version above 1, Copy splits into all-versions and latest-version
        /// entries, so the menu has four items instead of three.
        /// </summary>
        internal ContextMenu CreateContextMenuForMainList(ListViewViewModel dataContext, Guid tabId, ObservableCollection<ListViewItemElement> sourceContextSelectedItems, Services.Models.ObjectDescriptor destinationFolder)
        {
            var anyLocked = sourceContextSelectedItems.Any(i => i.IsCheckedOut);
            var contextMenu = new ContextMenu()
            {
                IsOpen = true
            };

            // Only the move payload carries the source tab id. Each entry gets its own ToList
            // snapshot of the selected items.
            contextMenu.Items.Add(new MenuItem()
            {
                Header = ClientTerms.DropContextMenu_Move,
                IsEnabled = !anyLocked,
                Command = dataContext.MoveCommand,
                CommandParameter = new TreeDragDropMoveData()
                {
                    Destination = destinationFolder,
                    SourceTabId = tabId,
                    Items = sourceContextSelectedItems.ToList()
                }
            });
            if (sourceContextSelectedItems.Any(d => d.VersionNumber > 1))
            {
                contextMenu.Items.Add(new MenuItem()
                {
                    Header = ClientTerms.DropContextMenu_CopyAllVersions,
                    Command = dataContext.CopyAllCommand,
                    CommandParameter = new TreeDragDropMoveData()
                    {
                        Destination = destinationFolder,
                        Items = sourceContextSelectedItems.ToList()
                    }
                });
                contextMenu.Items.Add(new MenuItem()
                {
                    Header = ClientTerms.DropContextMenu_CopyLastestVersion,
                    Command = dataContext.CopyCommand,
                    CommandParameter = new TreeDragDropMoveData()
                    {
                        Destination = destinationFolder,
                        Items = sourceContextSelectedItems.ToList()
                    }
                });
            }
            else
            {
                contextMenu.Items.Add(new MenuItem()
                {
                    Header = ClientTerms.DropContextMenu_Copy,
                    Command = dataContext.CopyCommand,
                    CommandParameter = new TreeDragDropMoveData()
                    {
                        Destination = destinationFolder,
                        Items = sourceContextSelectedItems.ToList()
                    }
                });
            }
            contextMenu.Items.Add(new MenuItem()
            {
                Header = ClientTerms.Common_Button_Cancel,
                Command = new RelayCommand((o) =>
                {
                    contextMenu.IsOpen = false;
                })
            });
            contextMenu.Closed += ContextMenu_Closed;
            return contextMenu;
        }
        /// <summary>
        /// When a three-item menu (Move, Copy, Cancel) closes, this runs the third entry's command
        /// with a null parameter; in that layout the third entry is Cancel, which sets IsOpen to
        /// false. Four-item menus run nothing here.
        /// </summary>
        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            if (sender is ContextMenu contextMenu && contextMenu.Items.Count == 3)
            {
                (contextMenu.Items[2] as MenuItem)?.Command.Execute(null);
            }
        }
    }
}

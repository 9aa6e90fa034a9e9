/*
 * Handles drops onto a data grid that shows a folder tree: files from the file system, file
 * contents embedded in the drag data, items dragged within the app (as a JSON stream or an
 * object), and row reordering. Files dropped on a folder are added there, one file dropped on a
 * document with the same extension becomes a new version, and internal items get a context menu on
 * the target row. Hovering a collapsed folder expands it once EXPAND_DELAY has passed since the
 * drag entered the grid. While the pointer is outside the grid, main-window and mouse-hook
 * handlers keep the drag window in place and end the drag on button release; these handlers are
 * attached on DragLeave and detached on re-entry, drop or stop.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Helpers.DragDropFramework;
using BrasaRio.WebDavClient.Models;
using Newtonsoft.Json;
using BrasaRio.Services.Models;
using DragEventArgs = System.Windows.DragEventArgs;
using DragEventHandler = System.Windows.DragEventHandler;
using Application = System.Windows.Application;

namespace BrasaRio.Client.Helpers.DragDropFrameworkData
{
    /// <summary>
    /// Basic implementation of the DataConsumer base that consumes items and files dropped on a tree grid
    /// </summary>
    public class TreeGridDataConsumer<TContainer, TObject> : DataConsumerBase
        where TContainer : UIElement
        where TObject : UIElement
    {
        #region Constructor

        public TreeGridDataConsumer(string[] dataFormats)
            : base(dataFormats)
        {
        }

        #endregion

        #region Public Property Override

        /// <summary>
        /// AllowDropMask requests every drop-target event the base knows, including DragLeave,
        /// which this class needs.
        /// </summary>
        public override DataConsumerActions DataConsumerActions
        {
            get
            {
                return DataConsumerActions.AllowDropMask;
            }
        }

        #endregion

        #region Inherited Method Overrides

        public override void DropTarget_DragEnter(object sender, DragEventArgs e)
        {
            // The isDragInside flag makes repeated DragEnter events without a DragLeave in between
            // do nothing, so only one expand timer runs per entry.
            if (!isDragInside)
            {
                isDragInside = true;

                base.DropTarget_DragEnter(sender, e);
                // The TimeSpan(long) constructor takes ticks of 100 ns, so 6,000,000 ticks is 0.6
                // seconds before doExpand turns on.
                timer = Observable.Timer(new TimeSpan(EXPAND_DELAY)).Subscribe(_ => { doExpand = true; });

                e.Effects = DragDropEffects.Move;
                e.Handled = true;

                // Re-entering the grid detaches the window-level handlers that DragLeave attached.
                UnsubscribeWindowEvents();
            }
        }

        public override void DropTarget_DragOver(object sender, DragEventArgs e)
        {
            DragOverOrDrop(false, sender, e);
        }

        public override void DropTarget_Drop(object sender, DragEventArgs e)
        {
            DragOverOrDrop(true, sender, e);
            UnsubscribeWindowEvents();
        }

        /// <summary>
        /// Leaving the grid cancels a pending expand and clears doExpand, so the next entry starts
        /// the delay again.
        /// </summary>
        public override void DropTarget_DragLeave(object sender, DragEventArgs e)
        {
            if (isDragInside)
            {
                isDragInside = false;

                timer?.Dispose();
                doExpand = false;
                e.Handled = true;

                // The view model is remembered only when the grid has a ListViewViewModel; only
                // then are the window-level handlers attached.
                if (sender is DataGrid dataGrid
                    && dataGrid.DataContext is ListViewViewModel viewModel)
                {
                    lastDataContext = viewModel;
                    SubscribeWindowEvents();
                }
            }
        }
        #endregion

        /// <summary>
        /// Outside the grid no drag events arrive here, so a released left button seen on the main
        /// window is taken as the end of the drag.
        /// </summary>
        private void MainWindow_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // When the button is released on the main window, the drag is over.
            if (e.LeftButton == MouseButtonState.Released)
            {
                StopDragging();
            }
        }
        /// <summary>
        /// Keeps the drag window under the pointer while it moves over the rest of the main window.
        /// </summary>
        private void MainWindow_PreviewDragOver(object sender, DragEventArgs e)
        {
            dragAdorner?.SetMousePosition();

            // The first main-window drag-over after leaving the grid clears any version-merge
            // highlight; lastDataContext is cleared so this happens once.
            if (lastDataContext != null)
            {
                HighlightAppendingItem(null);
                lastDataContext = null;
            }
        }

        /// <summary>
        /// The hook reports a button release wherever it happens, which also ends the drag when the
        /// pointer is outside the main window.
        /// </summary>
        private void MouseHook_OnMouseUp(object sender, System.Drawing.Point p)
        {
            StopDragging();
        }
        #region Private Methods

        private void DragOverOrDrop(bool bDrop, object sender, DragEventArgs e)
        {
            // Embedded file contents are checked before the switch, and the switch below still
            // runs on the same drag data afterwards.
            HandleDropFromOutlook(bDrop, sender, e);

            var data = GetData(e);
            switch (data)
            {
                // An internal drag can arrive as UTF-8 JSON in a stream. If it does not
                // deserialize to ListViewViewModelDrag, this case is skipped.
                case MemoryStream memoryStream
                    when JsonConvert.DeserializeObject(Encoding.UTF8.GetString(memoryStream.ToArray()),
                             typeof(ListViewViewModelDrag)) is ListViewViewModelDrag draggedModel:

                    HandleInternalTreeDropStream(draggedModel, bDrop, sender, e);
                    break;

                // The same drag model can also arrive as an object instead of a serialized stream.
                case ListViewViewModelDrag draggedObject:
                    HandleInternalTreeDropStream(draggedObject, bDrop, sender, e);
                    break;

                // A string array is taken as a list of file paths.
                case string[] fileNames:
                    HandleFiles(fileNames, bDrop, sender, null, e);
                    break;

                case TreeGridDataProvider<TContainer, TObject> dataProvider:
                    // this is only case of dropping at the middle of grid lines
                    HandleReorderGridLinesDrop(dataProvider, bDrop, e);
                    break;
            }

            e.Handled = true;
        }

        private void HandleDropFromOutlook(bool bDrop, object sender, DragEventArgs e)
        {
            var outlookData = new OutlookDataObject(e.Data);
            // Without a "FileContents" format there are no embedded files and the drag is left to
            // the switch in DragOverOrDrop.
            var contents = (MemoryStream[])outlookData.GetData("FileContents");

            if (contents == null)
            {
                return;
            }

            var fileNames = outlookData.GetFileNames();

            // The embedded streams are passed along so the files can be added from memory rather
            // than from disk paths.
            HandleFiles(fileNames.ToArray(), bDrop, sender, contents, e);
            e.Effects = DragDropEffects.Copy;
        }
        private void HandleReorderGridLinesDrop(TreeGridDataProvider<TContainer, TObject> dataProvider, bool bDrop, DragEventArgs e)
        {
            // The Move effect is set on every drag-over; the checks below run only on Drop.
            e.Effects = DragDropEffects.Move;
            e.Handled = true;
            if (!bDrop)
            {
                return;
            }
            TObject sourceObject = (dataProvider.SourceObject as TObject);
            TContainer dropTarget = Utilities.FindParentControlIncludingMe<TContainer>(e.Source as DependencyObject);
            // The row comes from the innermost element under the pointer, so dropping outside any
            // row cancels the reorder.
            DataGridRow dropTargetRow = Utilities.FindParentControlIncludingMe<DataGridRow>(e.OriginalSource as DependencyObject);
            if (dropTarget == null || dropTargetRow == null)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }
            if (((dropTarget as DataGrid)?.ItemsSource as IList) is not { } itemsSource)
            {
                return;
            }
            // A source that is not in the list gives index -1; the target must be found or nothing
            // changes.
            int sourceObjectIndex = itemsSource.IndexOf((sourceObject as FrameworkElement)?.DataContext);
            int targetObjectIndex = itemsSource.IndexOf(dropTargetRow.DataContext);
            if (targetObjectIndex < 0)
            {
                return;
            }
            // Adjusting one index accounts for the shift caused by inserting before removing.
            // Example: [A,B,C,D], drag A (0) onto C (2): target becomes 3, insert gives
            // [A,B,C,A,D], RemoveAt(0) gives [B,C,A,D]. Drag D (3) onto B (1): source becomes 4,
            // insert gives [A,D,B,C,D], RemoveAt(4) gives [A,D,B,C].
            if (targetObjectIndex > sourceObjectIndex)
            {
                targetObjectIndex++;
            }
            else
            {
                sourceObjectIndex++;
            }
            itemsSource.Insert(targetObjectIndex, (sourceObject as FrameworkElement)?.DataContext);
            itemsSource.RemoveAt(sourceObjectIndex);
        }
        /// <summary>
        /// fileStreams is null for plain path drops and holds one stream per name for embedded
        /// contents, in the same order.
        /// </summary>
        private void HandleFiles(string[] fileNames, bool bDrop, object sender, MemoryStream[] fileStreams, DragEventArgs e)
        {
            // Only a WPF DataObject dropped on a grid bound to ListViewViewModel is handled;
            // anything else returns without marking the event handled.
            if (!(e.Data is System.Windows.DataObject)
                || !(sender is DataGrid dataGrid)
                || !(dataGrid.DataContext is ListViewViewModel viewModel)
                || e.Source == null)
            {
                return;
            }

            DataGridRow? row = Utilities.FindParentControlIncludingMe<DataGridRow>(e.OriginalSource as DependencyObject);
            // Without a row under the pointer, for example below the last row, a placeholder
            // element for the view's root folder is used; its Type is left at the default value.
            ListViewItemElement treeItem = (row?.DataContext as ListViewItemElement
                                 ?? new ListViewItemElement { Path = viewModel.RootPath.Path, IsReadOnly = viewModel.RootPath.IsReadOnly });

            // Creates the drag window on the first call and only moves it afterwards, on drag-over
            // and drop alike.
            CreateToolTip(fileNames.ToArray(), e);

            // Types not listed here get no action beyond being marked handled.
            switch(treeItem.Type)
            {
                case ObjectType.RootFolder:
                case ObjectType.ContentsFolder:
                case ObjectType.HomeFolder:
                case ObjectType.Folder:
                    DropExternalFilesToFolderOrExpand(bDrop, false, viewModel, fileNames.ToList(), treeItem,
                            fileStreams != null ? fileStreams.ToList() : null);
                    break;
                case ObjectType.Document:
                    // A new version is offered only for exactly one file, a document not checked
                    // out, and a matching extension; everything else falls back to the document's
                    // parent folder.
                    if (fileNames.Length == 1
                        && !treeItem.IsCheckedOut
                        && CheckSameExtension(treeItem.Path.ToString(), fileNames[0]))
                    {
                        if (bDrop)
                        {
                            viewModel.AppendNewVersion(treeItem, fileNames[0], fileStreams != null ? fileStreams[0] : null);
                            StopDragging();
                        }
                        else
                        {
                            HighlightAppendingItem(row);
                        }
                    }
                    else
                    {
                        HighlightAppendingItem(null);
                        // wasDocument is true so hovering over a document never expands its parent
                        // folder.
                        treeItem = new ListViewItemElement { Path = treeItem.Parent.Path, IsReadOnly = treeItem.Parent.IsReadOnly };
                        DropExternalFilesToFolderOrExpand(bDrop, true, viewModel,
                           fileNames?.ToList(),
                           treeItem,
                           fileStreams != null ? fileStreams?.ToList() : null);
                    }
                    break;
            }
            e.Handled = true;
        }

        private void HandleInternalTreeDropStream(ListViewViewModelDrag sourceContext,  bool bDrop, object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.Move;
            e.Handled = true;

            // e.Effects is already Move here, so an unsupported sender still shows Move.
            if (!(sender is DataGrid dataGrid) || !(dataGrid.DataContext is ListViewViewModel viewModel) || e.Source == null)
            {
                return;
            }

            // Dropping below the last row or between cells finds no row; an empty DataGridRow with
            // a null DataContext then makes ShowContextMenuOrExpand use the view's root folder.
            var dropTarget = Utilities.FindParentControlIncludingMe<DataGridRow>(e.OriginalSource as DependencyObject);

            // If somebody drops at the bottom of the grid or between cells there is no row, so the folder of this view is used as the drop target
            if (dropTarget == null)
            {
                dropTarget = new DataGridRow();
                ShowContextMenuOrExpand(e, dropTarget, bDrop, viewModel, sourceContext.TabId, sourceContext.SelectedItems);
                return;
            }

            // Refused targets: a document, a row whose path contains the path of a dragged item
            // (the item itself or something inside it), or the folder that already holds a dragged
            // item.
            if (IsDocument(dropTarget)
                || (IsAncestorOf(sourceContext.SelectedItems, dropTarget)
                    || IsParentOf(sourceContext.SelectedItems, dropTarget)))
            {
                e.Effects = DragDropEffects.None;
                return;
            }

            ShowContextMenuOrExpand(e, dropTarget, bDrop, viewModel, sourceContext.TabId, sourceContext.SelectedItems);
        }

        private void ShowContextMenuOrExpand(DragEventArgs e, DataGridRow dropTarget, bool bDrop, ListViewViewModel? dataContext, Guid tabId, ObservableCollection<ListViewItemElement> sourceContextSelectedItems)
        {
            ListViewItemElement? element = dropTarget.DataContext as ListViewItemElement;

            // While DoubleClicked is set, a drop attaches no menu; the flag is reset to false at
            // the end of this method.
            if (bDrop && !dataContext.DoubleClicked)
            {
                // A document target is replaced by its parent folder, and a missing element by the
                // view's root path.
                ObjectDescriptor targetFolder = (element?.Type == ObjectType.Document ? element.Parent : element) ?? dataContext.RootPath;
                // Dropping into the folder that already contains a dragged item is refused even on
                // the root-folder fallback.
                if (IsParentOf(sourceContextSelectedItems, targetFolder.Path.ToString()))
                {
                    e.Effects = DragDropEffects.None;
                    return;
                }

                dropTarget.ContextMenu = CreateContextMenuForMainList(dataContext, tabId, sourceContextSelectedItems, targetFolder);
            }
            else if (element is { Type: ObjectType.Folder } && !element.IsExpanded && doExpand)
            {
                // During drag-over, a collapsed folder expands only after the delay timer has set
                // doExpand.
                dataContext?.ExpandCommand.Execute(element);
            }

            e.Effects = DragDropEffects.Move;
            e.Handled = true;
            if (dataContext != null)
            {
                dataContext.DoubleClicked = false;
            }
        }
        #endregion

        #region Private fields
        /// <summary>
        /// dragAdorner is the floating drag window built by CreateToolTip and torn down by
        /// StopDragging or a file drop.
        /// </summary>
        private DefaultAdorner dragAdorner;
        /// <summary>
        /// Set on DragLeave so the first main-window drag-over clears the highlight.
        /// </summary>
        private ListViewViewModel lastDataContext = null;
        /// <summary>
        /// Subscription to the expand timer, created on DragEnter and disposed on DragLeave.
        /// </summary>
        private IDisposable timer;
        private bool doExpand = false;
        private bool isDragInside = false;
        /// <summary>
        /// The row currently marked for a version merge, kept so the next highlight can clear it.
        /// </summary>
        private DataGridRow previousHighlight = null;
        /// <summary>
        /// Expand delay in TimeSpan ticks of 100 ns.
        /// </summary>
        private const int EXPAND_DELAY = 6000000;
        #endregion

        /// <summary>
        /// Each call adds another handler to each event, so it relies on the DragLeave guard to run
        /// once per exit.
        /// </summary>
        private void SubscribeWindowEvents()
        {
            Application.Current.MainWindow.PreviewDragOver += MainWindow_PreviewDragOver;
            Application.Current.MainWindow.MouseMove += MainWindow_MouseMove;

            Helpers.DragDropFramework.MouseHook.OnMouseUp+= MouseHook_OnMouseUp;
        }

        private void UnsubscribeWindowEvents()
        {
            Application.Current.MainWindow.PreviewDragOver -= MainWindow_PreviewDragOver;
            Application.Current.MainWindow.MouseMove -= MainWindow_MouseMove;

            Helpers.DragDropFramework.MouseHook.OnMouseUp-= MouseHook_OnMouseUp;
        }

        /// <summary>
        /// Clears the highlight, closes the drag window and detaches the window-level handlers; it
        /// runs on drop of a new version, on mouse release outside the grid, and from the hook.
        /// </summary>
        private void StopDragging()
        {
            HighlightAppendingItem(null);
            lastDataContext = null;
            if (dragAdorner != null)
            {
                dragAdorner.DestroyDragDropWindow();
            }

            dragAdorner = null;
            UnsubscribeWindowEvents();
        }

        /// <summary>
        /// Passing null only clears the previous highlight; the flag is set through
        /// IsMergingDragProperty.
        /// </summary>
        private void HighlightAppendingItem(DataGridRow row)
        {
            // Unhighlight previous item
            if (previousHighlight != null)
            {
                previousHighlight.SetValue(DragDropHelper.IsMergingDragProperty, false);
            }

            // Highlight current item
            if (row != null)
            {
                row.SetValue(DragDropHelper.IsMergingDragProperty, true);
            }
            previousHighlight = row;
        }

        private bool CheckSameExtension(string treeItemPath, string fileName)
        {
            string sourceExtension = GetExtension(fileName);
            // Only the last path segment is examined. Example: "/docs/report.docx" gives
            // "/report.docx", then ".docx". The == compare is ordinal and case-sensitive, so
            // ".DOCX" and ".docx" do not match.
            string targetExtension = GetExtension(treeItemPath.Substring(treeItemPath.LastIndexOf("/", StringComparison.Ordinal)));
            return sourceExtension == targetExtension;
        }

        /// <summary>
        /// Any exception from Path.GetExtension gives an empty string, which still matches another
        /// empty extension.
        /// </summary>
        private string GetExtension(string path)
        {
            try
            {
                return Path.GetExtension(path);
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// dataContext null means nothing happens on either drag-over or drop.
        /// </summary>
        private void DropExternalFilesToFolderOrExpand(bool bDrop, bool wasDocument, ListViewViewModel dataContext, List<string> fileNames, ListViewItemElement targetTreeItem, List<MemoryStream> fileStreams)
        {
            if (dataContext == null)
            {
                return;
            }

            if (bDrop)
            {
                if (dragAdorner != null)
                    dragAdorner.DestroyDragDropWindow();

                dragAdorner = null;

                // Switching Topmost on and back off brings the main window above other windows
                // without leaving it pinned.
                Application.Current.MainWindow.Topmost = true;
                Application.Current.MainWindow.Topmost = false;

                dataContext.AddFiles(fileNames, targetTreeItem, fileStreams);
            }
            else
            {
                // During drag-over, only a collapsed folder reached directly, not through a
                // document, expands, and only after the delay.
                if (!targetTreeItem.IsExpanded
                    && (doExpand && !wasDocument))
                {
                    dataContext.ExpandCommand.Execute(targetTreeItem);
                }
            }
        }

        private bool IsDocument(DataGridRow dropTarget)
        {
            ListViewItemElement element = (dropTarget.DataContext as ListViewItemElement);
            if (element == null)
            {
                return false;
            }
            if (element.Type == ObjectType.Document)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// This is a substring test on the full path text, so any target whose path contains a
        /// dragged item's path counts, including the dragged item itself.
        /// </summary>
        private bool IsAncestorOf(ObservableCollection<ListViewItemElement> sourceContextSelectedItems, DataGridRow dropTarget)
        {
            ListViewItemElement? element = (dropTarget.DataContext as ListViewItemElement);
            foreach (var item in sourceContextSelectedItems)
            {
                if (element != null && element.Path.ToString().Contains(item.Path.ToString()))
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsParentOf(ObservableCollection<ListViewItemElement> sourceContextSelectedItems, DataGridRow dropTarget)
        {
            var element = (dropTarget.DataContext as ListViewItemElement);
            return element != null && IsParentOf(sourceContextSelectedItems, element.Path.ToString());
        }

        /// <summary>
        /// Compares each dragged item's parent path with the given path, ignoring case.
        /// </summary>
        private bool IsParentOf(ObservableCollection<ListViewItemElement> sourceContextSelectedItems, string path)
        {
            foreach (var item in sourceContextSelectedItems)
            {
                if (String.Equals(item.Parent.Path.ToString(), path, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only the first call builds the adorner from the file names; later calls keep its
        /// contents and just move it.
        /// </summary>
        private void CreateToolTip(string[] files, DragEventArgs e)
        {
            if (dragAdorner == null)
            {
                List<ListViewItemElement> toolTipData = files.Select(@file => new ListViewItemElement
                {
                    Name = Path.GetFileName(@file),
                    Path = new DavPath(@file)
                }).ToList();
                // No window is built when there is no main window, so the next call tries again.
                if (Application.Current.MainWindow != null)
                {
                    dragAdorner = new DefaultAdorner((UIElement)Application.Current.MainWindow.Content, toolTipData);
                    dragAdorner.CreateDragDropWindow(toolTipData);
                    dragAdorner.SetMousePosition();
                }
            }
            else
            {
                if (Application.Current.MainWindow != null)
                    dragAdorner.SetMousePosition();
            }
        }
    }
}

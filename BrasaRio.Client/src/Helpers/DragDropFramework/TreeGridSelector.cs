/*
 * Adds rubber-band multiselection to a DataGrid through the attached Enabled property. Setting it
 * to true on a DataGrid forces Extended selection and creates an instance that subscribes to the
 * grid's mouse and selection events; those subscriptions keep the instance alive. A left press on
 * empty content captures the mouse and starts a rectangle, mouse moves stretch it and the release
 * ends it. SelectionAdorner draws the rectangle and ItemsControlSelector selects the items it
 * covers. A press on an already selected item marks a drag instead, and items deselected during
 * that drag are put back once.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrasaRio.Client.Helpers.DragDropFramework
{
    public sealed class TreeGridSelector
    {
        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.RegisterAttached(
            "Enabled", typeof(bool), typeof(TreeGridSelector),
                new UIPropertyMetadata(false, IsEnabledChangedCallback));

        private SelectionAdorner selectionRect;

        private readonly DataGrid grid;
        private ScrollContentPresenter scrollContent;
        private ItemsControlSelector selector;
        private bool startedDragging;
        private bool mouseCaptured;

        private Point start;
        private Point end;
        /// <summary>
        /// True when the scroll content presenter was found at construction. If it was not, the
        /// first press retries.
        /// </summary>
        private readonly bool isRegistered;

        /// <summary>
        /// Items restored during the current drag. Each is restored only once, and the list is
        /// cleared on release.
        /// </summary>
        private List<object> removedItems = new List<object>();

        public TreeGridSelector(DataGrid grid)
        {
            this.grid = grid;
            isRegistered = Register();
        }

        public static bool GetEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnabledProperty);
        }

        public static void SetEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(EnabledProperty, value);
        }

        /// <summary>
        /// Acts only when the target is a DataGrid and the new value is true. Setting the property
        /// to false does nothing here.
        /// </summary>
        private static void IsEnabledChangedCallback(
          DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is DataGrid) || !(bool)e.NewValue)
            {
                return;
            }

            var dataGrid = (DataGrid)d;
            if (dataGrid.SelectionMode == DataGridSelectionMode.Single)
            {
                dataGrid.SelectionMode = DataGridSelectionMode.Extended;
            }

            new TreeGridSelector(dataGrid);
        }

        private bool Register()
        {
            grid.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            grid.MouseLeftButtonUp += OnMouseLeftButtonUp;
            grid.MouseMove += OnMouseMove;
            grid.SelectionChanged += OnSelectionChanged;
            AddSelectionAdorner();
            return scrollContent != null;
        }

        /// <summary>
        /// Needs the grid's template to contain a scroll viewer with a ScrollContentPresenter.
        /// Otherwise nothing is created and scrollContent stays null.
        /// </summary>
        private void AddSelectionAdorner()
        {
            var scrollViewer = grid.GetScrollViewer();
            if (scrollViewer == null)
            {
                return;
            }

            scrollContent = scrollViewer.GetVisualChild<ScrollContentPresenter>();
            if (scrollContent != null)
            {
                selectionRect = new SelectionAdorner(scrollContent);
                scrollContent.AdornerLayer.Add(selectionRect);
                selector = new ItemsControlSelector(grid);
            }
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (mouseCaptured)
            {
                mouseCaptured = false;
                scrollContent.ReleaseMouseCapture();
                StopSelection();
            }

            removedItems.Clear();
            startedDragging = false;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!mouseCaptured)
            {
                return;
            }

            end = e.GetPosition(scrollContent);
            UpdateSelection();
        }

        /// <summary>
        /// While a drag from a selected item is under way, items the grid deselects are added back
        /// and the event is marked handled, so the multiselection survives the press.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (startedDragging && e.RemovedItems.Count > 0)
            {
                bool itemRemoved = false;
                foreach (object item in e.RemovedItems)
                {
                    if (!removedItems.Contains(item))
                    {
                        removedItems.Add(item);
                        grid.SelectedItems.Add(item);
                        itemRemoved = true;
                    }
                }

                if (itemRemoved)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Builds a zero-size rectangle at the press point in grid coordinates. If it touches a
        /// selected item, the press starts a drag. Otherwise a press inside the content bounds, not
        /// on scroll bars or outside, tries to start a rubber band.
        /// </summary>
        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!isRegistered && scrollContent == null)
            {
                AddSelectionAdorner();
            }

            startedDragging = false;
            var point = e.GetPosition(scrollContent);
            var upLeft = scrollContent.TranslatePoint(point, grid);
            var downRight = scrollContent.TranslatePoint(point, grid);
            if (selector.OverlapsSelectedItem(new Rect(upLeft, downRight)))
            {
                startedDragging = true;
            }
            else if (point.X >= 0 && point.X < scrollContent.ActualWidth
              && point.Y >= 0 && point.Y < scrollContent.ActualHeight)
            {
                mouseCaptured = TryCaptureMouse(e);
                if (mouseCaptured)
                {
                    StartSelection(point);
                }
            }
        }

        /// <summary>
        /// A press on a TextBlock or Image never starts a rubber band. For any other element, a
        /// synthetic MouseDown is raised first, and the band starts only if the grid holds capture
        /// afterwards. When no UIElement is hit, capture is taken directly. In the end the
        /// presenter, not the grid, holds capture.
        /// </summary>
        private bool TryCaptureMouse(MouseButtonEventArgs e)
        {
            var point = e.GetPosition(scrollContent);
            if (scrollContent.InputHitTest(point) is UIElement element)
            {
                if (element is TextBlock || element is Image)
                {
                    return false;
                }

                var e2 = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left, e.StylusDevice)
                {
                    RoutedEvent = Mouse.MouseDownEvent,
                    Source = e.Source
                };
                element.RaiseEvent(e2);
                if (Mouse.Captured != grid)
                {
                    return false;
                }
            }

            return scrollContent.CaptureMouse();
        }

        private void StopSelection()
        {
            selectionRect.IsEnabled = false;
        }

        private void StartSelection(Point location)
        {
            grid.Focus();
            start = location;
            end = location;
            // Without Ctrl or Shift, the band replaces the current selection; with either key, it
            // adds to the existing selection.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0 && (Keyboard.Modifiers & ModifierKeys.Shift) == 0)
            {
                grid.SelectedItems.Clear();
            }

            selector.Reset();
            UpdateSelection();
            selectionRect.IsEnabled = true;
        }

        /// <summary>
        /// Turns the two corners into a normalized rectangle: start (100, 50) and end (40, 80) give
        /// x 40, y 50, width 60, height 30. The rectangle is drawn in presenter coordinates and
        /// passed to the selector in grid coordinates.
        /// </summary>
        private void UpdateSelection()
        {
            var x = Math.Min(start.X, end.X);
            var y = Math.Min(start.Y, end.Y);
            var width = Math.Abs(end.X - start.X);
            var height = Math.Abs(end.Y - start.Y);
            var source = new Rect(x, y, width, height);
            selectionRect.SelectionArea = source;
            var upLeft = scrollContent.TranslatePoint(source.TopLeft, grid);
            var downRight = scrollContent.TranslatePoint(source.BottomRight, grid);
            selector.UpdateSelection(new Rect(upLeft, downRight));
        }
    }
}

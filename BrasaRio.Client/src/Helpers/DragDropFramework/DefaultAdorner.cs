/*
 * Shows a drag preview of the dragged list items: one row per item with an icon and a name, topped
 * by a count badge when more than one item is dragged. The same content can be drawn as an adorner
 * over the adorned element. CreateDragDropWindow can also show it in a borderless, transparent
 * window placed at the mouse's screen position. That window is held in a field, reused while it is
 * open and released by DestroyDragDropWindow. SetMousePosition moves the window to the current
 * mouse position.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Models;
using WpfScreenHelper;
using Application = System.Windows.Application;
using Orientation = System.Windows.Controls.Orientation;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace BrasaRio.Client.Helpers.DragDropFramework
{
    public class DefaultAdorner : Adorner
    {
        /// <summary>
        /// Translation appended in GetDesiredTransform. SetMousePosition resets it to zero.
        /// </summary>
        private Point adornerOffset;

        private readonly UIElement child;

        /// <summary>
        /// Non-null only between CreateDragDropWindow and DestroyDragDropWindow.
        /// </summary>
        private Window dragdropWindow;

        public DefaultAdorner(UIElement adornedElement, List<ListViewItemElement> adornerElements)
          : base(adornedElement)
        {
            // The adorner's single visual child, built once from the items passed to the
            // constructor.
            child = CreateContent(adornerElements);
        }

        /// <summary>
        /// Returns null for a null list. A null entry produces no row, but the badge shows the
        /// list's Count, so a list of three with one null shows 3 above two rows.
        /// </summary>
        private UIElement CreateContent(List<ListViewItemElement> adornerElements)
        {
            var elements = new List<UIElement>();
            if (adornerElements != null)
            {
                foreach (var descriptor in adornerElements)
                {
                    if (descriptor == null)
                    {
                        continue;
                    }

                    var para = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Stretch };
                    var fill = new ImageBrush(IconExtractor.ConvertIcon(descriptor)) { Opacity = 0.8 };
                    var rect = new Rectangle { RadiusX = 3.0, RadiusY = 3.0, Width = 16.0, Height = 16.0, Margin = new Thickness(5), Fill = fill };
                    para.Children.Add(rect);
                    var oItemName = new TextBlock { Text = descriptor.Name, Margin = new Thickness(5.0), Width = 150 };
                    para.Children.Add(oItemName);
                    elements.Add(para);
                }
                // Rows stack vertically, and the panel is capped at 400 units tall.
                var panel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Stretch, MaxHeight = 400 };
                if (adornerElements.Count > 1)
                {
                    var count = new Border
                    {
                        CornerRadius = new CornerRadius(50),
                        MinWidth = 20,
                        MinHeight = 20,
                        Margin = new Thickness(5),
                        Background = (SolidColorBrush)Application.Current.Resources["DefaultButtonColor"],
                        BorderThickness = new Thickness(1),
                        BorderBrush = new SolidColorBrush(Color.FromRgb(255, 255, 255)),
                        Child = new TextBlock { Foreground = new SolidColorBrush(Color.FromRgb(255, 255, 255)), Text = adornerElements.Count.ToString(), Padding = new Thickness(5), HorizontalAlignment = HorizontalAlignment.Center },
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    // The badge is added before the rows, so it sits above them.
                    panel.Children.Add(count);
                }
                foreach (var uEle in elements)
                {
                    panel.Children.Add(uEle);
                }
 
                return panel;
            }
            return null;
        }
 
        /// <summary>
        /// Always reports exactly one visual child: the content built in the constructor.
        /// </summary>
        protected override int VisualChildrenCount => 1;
 
        public void SetMousePosition()
        {
            adornerOffset.X = 0;
            adornerOffset.Y = 0;
            UpdateWindowLocation();
        }
 
        protected override Visual GetVisualChild(int index) => child;
 
        protected override Size MeasureOverride(Size finalSize)
        {
            child.Measure(finalSize);
            return child.DesiredSize;
        }
 
        protected override Size ArrangeOverride(Size finalSize)
        {
            child.Arrange(new Rect(finalSize));
            return finalSize;
        }
 
        /// <summary>
        /// Applies the layout transform first, then shifts by adornerOffset.
        /// </summary>
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup returnValue = new GeneralTransformGroup();
            returnValue.Children.Add(base.GetDesiredTransform(transform));
            returnValue.Children.Add(new TranslateTransform(adornerOffset.X, adornerOffset.Y));
            return returnValue;
        }
 
        /// <summary>
        /// Does nothing for a null list. Otherwise it creates the window only if none exists,
        /// replaces its content with freshly built rows, moves it to the mouse and shows it.
        /// </summary>
        public void CreateDragDropWindow(List<ListViewItemElement> adornerElements)
        {
            if (adornerElements != null)
            {
                // A window is created when none is open; its content is rebuilt for each drag.
                if (dragdropWindow == null)
                {
                    // The window has no chrome, a transparent background and no taskbar entry, and
                    // it is not hit-testable. It sizes itself to fit the rows.
                    dragdropWindow = new Window
                    {
                        WindowStyle = WindowStyle.None,
                        AllowsTransparency = true,
                        AllowDrop = false,
                        Background = Brushes.Transparent,
                        IsHitTestVisible = false,
                        SizeToContent = SizeToContent.WidthAndHeight,
                        ShowInTaskbar = false
                    };
                }
                dragdropWindow.Content = CreateContent(adornerElements);
 
                UpdateWindowLocation();
                dragdropWindow.Show();
            }
        }
 
        /// <summary>
        /// Keeps the window's current width and height and moves its top-left corner to the mouse.
        /// Screen coordinates are truncated to int, so (812.6, 300.2) becomes (812, 300).
        /// </summary>
        private void UpdateWindowLocation()
        {
            if (dragdropWindow != null)
            {
                var mousePos = MouseHelper.MousePosition;
                var p = WpfScreenHelper.WindowHelper.GetWindowPlacement(dragdropWindow);
                WpfScreenHelper.WindowHelper.SetWindowPosition(dragdropWindow, (int)mousePos.X, (int)mousePos.Y, (int)p.Width, (int)p.Height);
            }
        }
 
        public void DestroyDragDropWindow()
        {
            if (dragdropWindow != null)
            {
                // The window is closed; the next CreateDragDropWindow call creates a new one.
                dragdropWindow.Content = null;
                dragdropWindow.Close();
                dragdropWindow = null;
            }
        }
    }
}

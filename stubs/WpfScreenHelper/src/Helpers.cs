// Stand-in of WpfScreenHelper's MouseHelper and WindowHelper for building and running the BrasaRio client
// without the vendor's library: positions are in screen pixels, turned into the window's device-independent
// units through its presentation source (1:1 before the window is shown).
using System.Windows;
using System.Windows.Media;

namespace WpfScreenHelper
{
    public static class MouseHelper
    {
        public static Point MousePosition
        {
            get
            {
                var position = System.Windows.Forms.Control.MousePosition;
                return new Point(position.X, position.Y);
            }
        }
    }

    public static class WindowHelper
    {
        public static Rect GetWindowPlacement(Window window)
        {
            var toDevice = ToDevice(window);
            var size = toDevice.Transform(new Vector(window.ActualWidth, window.ActualHeight));
            return new Rect(toDevice.Transform(new Point(window.Left, window.Top)), new Size(size.X, size.Y));
        }

        /// <summary>
        /// A width or height of 0 or less leaves that size as it is.
        /// </summary>
        public static void SetWindowPosition(Window window, int x, int y, int width, int height)
        {
            var fromDevice = ToDevice(window);
            fromDevice.Invert();
            var topLeft = fromDevice.Transform(new Point(x, y));
            var size = fromDevice.Transform(new Vector(width, height));
            window.Left = topLeft.X;
            window.Top = topLeft.Y;
            if (width > 0)
                window.Width = size.X;
            if (height > 0)
                window.Height = size.Y;
        }

        private static Matrix ToDevice(Visual visual) =>
            PresentationSource.FromVisual(visual)?.CompositionTarget?.TransformToDevice ?? Matrix.Identity;
    }
}

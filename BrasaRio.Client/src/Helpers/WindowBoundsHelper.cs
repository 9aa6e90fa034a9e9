/*
 * Saves and restores a window's position, size and maximized state through the attached Bounds
 * property. Setting Bounds on a Window runs SetWindowBounds, which fits the saved rectangle to the
 * area covered by all monitors. SaveWindowBounds captures the window's normal-state rectangle and
 * writes it into Bounds.
 */
using System.Windows;
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Helpers
{
    public static class WindowBoundsHelper
    {
        public static readonly DependencyProperty BoundsProperty =
            DependencyProperty.RegisterAttached("Bounds", typeof(WindowBounds), typeof(Window),
                new PropertyMetadata(new WindowBounds(), BoundsPropertyChanged));

        public static WindowBounds GetBounds(DependencyObject element)
        {
            return (WindowBounds)element.GetValue(BoundsProperty);
        }

        public static void SetBounds(DependencyObject element, WindowBounds value)
        {
            element.SetValue(BoundsProperty, value);
        }

        private static void BoundsPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SetWindowBounds(sender as Window, e.NewValue as WindowBounds);
        }

        public static void SetWindowBounds(Window window, WindowBounds bounds)
        {
            // Left, Top, Width and Height all equal to zero count as no saved bounds. In that case
            // the window keeps its own placement, and even the Maximized flag is ignored.
            if (window == null || bounds.BoundsIsNullOrEmpty()) return;

            // Starts as a zero-size rect at (0,0), so the union of monitor bounds always includes
            // the origin.
            var virtualScreen = new Rect();
            foreach (var screen in System.Windows.Forms.Screen.AllScreens)
            {
                var screenBounds = new Rect(
                    new Point(screen.Bounds.X, screen.Bounds.Y),
                    new Size(screen.Bounds.Width, screen.Bounds.Height));

                virtualScreen.Union(screenBounds);
            }

            // These clamps write into the passed WindowBounds object itself, so the caller sees
            // the adjusted values.
            if (bounds.Top < virtualScreen.Top) bounds.Top = virtualScreen.Top;
            if (bounds.Left < virtualScreen.Left) bounds.Left = virtualScreen.Left;

            // Trace with a 1920x1080 virtual screen and Top 900, Height 400: 1300 exceeds 1080, so
            // Top becomes 900 - 1080 = -180, which is raised to 0. Since 0 + 400 fits, Height
            // stays 400.
            if (bounds.Top + bounds.Height > virtualScreen.Height)
            {
                window.Top = bounds.Top - virtualScreen.Height;
                if (window.Top < 0) window.Top = 0;
                if (window.Top + bounds.Height > virtualScreen.Height) window.Height = virtualScreen.Height - window.Top;
                else window.Height = bounds.Height;
            }
            else
            {
                window.Top = bounds.Top;
                window.Height = bounds.Height;
            }

            if (bounds.Left + bounds.Width > virtualScreen.Width)
            {
                window.Left = bounds.Left - virtualScreen.Width;
                if (window.Left < 0) window.Left = 0;
                if (window.Left + bounds.Width > virtualScreen.Width) window.Width = virtualScreen.Width - window.Left;
                else window.Width = bounds.Width;
            }
            else
            {
                window.Left = bounds.Left;
                window.Width = bounds.Width;
            }

            // Maximized is applied last, after the normal-state position and size are set.
            if (bounds.Maximized) window.WindowState = WindowState.Maximized;
        }

        public static void SaveWindowBounds(Window window)
        {
            WindowBounds bound;
            // When the window is maximized, RestoreBounds holds the normal-state rectangle, so
            // that is saved instead of the maximized size. An empty RestoreBounds falls back to
            // the current values.
            if (window.WindowState == WindowState.Maximized && !window.RestoreBounds.IsEmpty)
            {
                bound = new WindowBounds
                {
                    Left = window.RestoreBounds.Left,
                    Top = window.RestoreBounds.Top,
                    Height = window.RestoreBounds.Height,
                    Width = window.RestoreBounds.Width,
                    Maximized = window.WindowState == WindowState.Maximized
                };
            }
            else
            {
                bound = new WindowBounds
                {
                    Left = window.Left,
                    Top = window.Top,
                    Height = window.Height,
                    Width = window.Width,
                    Maximized = window.WindowState == WindowState.Maximized
                };
            }

            var bounds = bound;

            window.SetValue(BoundsProperty, bounds);
        }

        public static bool BoundsIsNullOrEmpty(this WindowBounds bounds)
        {
            return bounds == null || (bounds.Left == 0.0 && bounds.Top == 0.0 && bounds.Width == 0.0 &&
                                      bounds.Height == 0.0);
        }
    }
}

/*
 * Event handlers for a custom window template's title bar: close, minimize, maximize or restore,
 * and left-button drag. Each handler finds the window as the TemplatedParent of the sending
 * element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrasaRio.Client.Styles
{
    public partial class WindowStyle
    {
        private void CloseClick(object sender, RoutedEventArgs e)
        {
            var window = (Window)((FrameworkElement)sender).TemplatedParent;
            window.Close();
        }

        private void MaximizeRestoreClick(object sender, RoutedEventArgs e)
        {
            var window = (Window)((FrameworkElement)sender).TemplatedParent;
            // Normal becomes Maximized; any other state, Maximized or Minimized, becomes Normal.
            window.WindowState = window.WindowState == WindowState.Normal ? WindowState.Maximized : WindowState.Normal;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var window = (Window)((FrameworkElement)sender).TemplatedParent;

            // DragMove throws unless the left mouse button is pressed, so only left-button presses
            // start a drag.
            if (e.ChangedButton == MouseButton.Left)
            {
                window.DragMove();
            }
        }

        private void MinimizeClick(object sender, RoutedEventArgs e)
        {
            var window = (Window)((FrameworkElement)sender).TemplatedParent;

            window.WindowState = WindowState.Minimized;
        }
    }
}

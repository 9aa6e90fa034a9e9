/*
 * Event handlers for a dialog window template. Each handler gets the window as the TemplatedParent
 * of the sending element, so the element must sit directly in the Window's control template.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrasaRio.Client.Styles
{
    public partial class DialogStyle
    {
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var window = (Window)((FrameworkElement)sender).TemplatedParent;

            if (e.ChangedButton == MouseButton.Left)
            {
                // DragMove throws unless the left button is down, so other buttons are ignored.
                window.DragMove();
            }
        }

        private void CloseClick(object sender, RoutedEventArgs e)
        {
            var window = (Window)((FrameworkElement)sender).TemplatedParent;

            window.Close();
        }

        private void HelpClick(object sender, RoutedEventArgs e)
        {
            var tag = (sender as Button)?.Tag?.ToString();
            // The button's Tag text is used as the target of the started process.
            Process.Start(new ProcessStartInfo(tag));
            e.Handled = true;
        }
    }
}

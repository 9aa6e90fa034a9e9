/*
 * Base window for the client's dialogs. It centers each dialog on the application's main window
 * and blocks resizing. On closing, it clears the main view's tab shade and refocuses the main
 * window.
 */
using System.ComponentModel;
using System.Windows;

namespace BrasaRio.Client.Dialogs
{
    /// <summary>
    /// Interaction logic for BaseDialogWindow.
    /// </summary>
    public class BaseDialogWindow : Window
    {
        public BaseDialogWindow()
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            Owner = Application.Current.MainWindow;

            Closing += OnWindowClosing;
        }

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // Skips the cleanup when another Closing handler has already cancelled the close.
            if (e.Cancel)
                return;

            OnWindowClosing();
        }

        protected virtual void OnWindowClosing()
        {
            if (Owner.DataContext is Components.Shell.ShellViewModel model)
                model.Main?.RemoveTabShade();

            Owner?.Focus();
        }
    }
}

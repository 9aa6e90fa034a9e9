/*
 * Restores the application's main window if it is minimized and raises it in front of other
 * windows. Nothing happens when there is no main window.
 */
using System.Windows;

namespace BrasaRio.Client.Helpers
{
  public class AppWindowHelper
  {
    public void BringBrasaRioToFront()
    {
      var mainWindow = Application.Current.MainWindow;
      if (mainWindow != null)
      {
        if (mainWindow.WindowState == WindowState.Minimized)
        {
          mainWindow.WindowState = WindowState.Normal;
        }

        // Turning Topmost on and then straight off lifts the window to the front without leaving
        // it pinned above other applications.
        mainWindow.Topmost = true;
        mainWindow.Topmost = false;
      }
    }
  }
}

/*
 * Centers a dialog window over an owner WPF window. The constructor queues a search on the
 * dispatcher. Each pass enumerates the current thread's windows and moves the first one with class
 * name "#32770" so that it is centered on the owner. If no such window is found, the search is
 * queued again, for up to ten passes, and Dispose stops any pass that is still pending.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using MethodInvoker=System.Windows.Forms.MethodInvoker;

namespace BrasaRio.Client.Helpers
{
  public class DialogWindowHelper : IDisposable
  {
    /// <summary>
    /// Counts the passes made. The -1 that Dispose sets makes any queued pass return at once.
    /// </summary>
    private int triesNumber = 0;
    private readonly Window ownerWindow;

    public DialogWindowHelper(Window owner)
    {
      this.ownerWindow = owner;
      Application.Current.Dispatcher.BeginInvoke(new MethodInvoker(this.FindDialog));
    }

    private void FindDialog()
    {
      if (this.triesNumber < 0)
      {
        return;
      }

      EnumThreadWndProc callback = this.CheckWindow;
      // EnumThreadWindows returns true only when the callback let the enumeration run to the end,
      // meaning no dialog was found. That is the case that schedules another try.
      if (EnumThreadWindows(GetCurrentThreadId(), callback, IntPtr.Zero))
      {
        if (++this.triesNumber < 10)
        {
          Application.Current.Dispatcher.BeginInvoke(new MethodInvoker(this.FindDialog));
        }
      }
    }

    private bool CheckWindow(IntPtr hWnd, IntPtr lp)
    {
      var sb = new StringBuilder(260);
      GetClassName(hWnd, sb, sb.Capacity);
      // A window of any other class returns true so the enumeration goes on. Returning false after
      // the move stops it.
      if (sb.ToString() != "#32770")
      {
        return true;
      }

      Rectangle frm = new Rectangle((int)this.ownerWindow.Left, (int)this.ownerWindow.Top, (int)this.ownerWindow.Width, (int)this.ownerWindow.Height);

      GetWindowRect(hWnd, out var r);
      // The new position is the owner's edge plus half the leftover space. For example, an owner
      // with Left 100 and Width 800 and a dialog 400 wide give x = 100 + (800 - 400) / 2 = 300.
      // The dialog's width and height stay the same.
      MoveWindow(hWnd, 
                 frm.Left + (frm.Width - r.Right + r.Left) / 2, 
                 frm.Top + (frm.Height - r.Bottom + r.Top) / 2, 
                 r.Right - r.Left, 
                 r.Bottom - r.Top, 
                 true);
      return false;
    }
    private struct RECT
    {
      public int Left, Top, Right, Bottom;
    }

    [DllImport("user32.dll")]
    private static extern bool EnumThreadWindows(int tid, EnumThreadWndProc callback, IntPtr lp);

    private delegate bool EnumThreadWndProc(IntPtr hWnd, IntPtr lp);

    [DllImport("kernel32.dll")]
    private static extern int GetCurrentThreadId();

    [DllImport("user32.dll")]
    private static extern int GetClassName(IntPtr hWnd, StringBuilder buffer, int buflen);

    [DllImport("user32.dll")]
    private static extern bool GetWindowRect(IntPtr hWnd, out RECT rc);

    [DllImport("user32.dll")]
    private static extern bool MoveWindow(IntPtr hWnd, int x, int y, int w, int h, bool repaint);

    public void Dispose()
    {
      this.triesNumber = -1;
    }
  }
}

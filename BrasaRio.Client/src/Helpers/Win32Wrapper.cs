/*
 * Exposes a WPF window's native handle as a Windows Forms IWin32Window, the owner type that
 * Windows Forms dialogs accept.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using IWin32Window=System.Windows.Forms.IWin32Window;

namespace BrasaRio.Client.Helpers
{
  public class Win32Wrapper : IWin32Window
  {
    public IntPtr Handle { get; }

    public Win32Wrapper(Window window)
    {
      // The handle is read only once, here. Before the window has a native source it is
      // IntPtr.Zero.
      Handle = new WindowInteropHelper(window).Handle;
    }
  }
}

/*
 * Keeps a window from being sized below its MinWidth and MinHeight by hooking its Win32 message
 * procedure. SetHook attaches WindowProc, which clamps the size proposed in each
 * WM_WINDOWPOSCHANGING message before Windows applies it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using ControlzEx.Standard;

namespace BrasaRio.Client.Helpers
{
    public class WindowHelper : Window
    {
        public void SetHook(Window window)
        {
            var interopHelper = new WindowInteropHelper(window);
            var interopHwnd = interopHelper.Handle;
            // FromHwnd gives null when the handle has no HwndSource yet (for example before the
            // window is shown), and then no hook is added.
            var windowHandle = HwndSource.FromHwnd(interopHwnd);
            windowHandle?.AddHook(WindowProc);
        }

        /// <summary>
        /// MinHeight / MinWidth will still work normally and possibly override the values set
        /// </summary>
        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == Common.WM_WINDOWPOSCHANGING)
                if (System.Runtime.InteropServices.Marshal.PtrToStructure(lParam, typeof(WINDOWPOS)) is WINDOWPOS wp)
                {
                    // Pure moves or z-order changes carry no size, so they pass through untouched.
                    if (((int)wp.flags & (int)SWP.NOSIZE) != 0)
                        return IntPtr.Zero;
                    if (!(HwndSource.FromHwnd(hwnd)?.RootVisual is Window window))
                        return IntPtr.Zero;
                    var hasChanges = false;
                    // With MinWidth 400 and a proposed cx of 300, cx becomes 400.
                    if (wp.cx < window.MinWidth)
                    {
                        wp.cx = Convert.ToInt32(window.MinWidth);
                        hasChanges = true;
                    }

                    if (wp.cy < window.MinHeight)
                    {
                        wp.cy = Convert.ToInt32(window.MinHeight);
                        hasChanges = true;
                    }

                    if (!hasChanges)
                        return IntPtr.Zero;
                    // The clamped struct is written back into the message buffer so Windows uses
                    // it, and handled stops further hooks from seeing the message.
                    Marshal.StructureToPtr(wp, lParam, true);
                    handled = true;
                }

            return (IntPtr)0;
        }
    }
}

/*
 * Window code-behind that binds the window's bounds two-way to the view model's MainWindowBounds
 * through WindowBoundsHelper.BoundsProperty, saves them on close and then shuts down the
 * dispatcher. After the native handle exists, it hooks the window procedure to supply maximized
 * size and position from the current monitor's working area and to clamp proposed sizes to
 * MinWidth and MinHeight. Each activation sets the view model's Activated flag.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using ControlzEx.Standard;
using BrasaRio.Client.Helpers;
using MessageBox = System.Windows.Forms.MessageBox;

namespace BrasaRio.Client.Components.Shell;

public partial class ShellView
{
    public ShellView()
    {
        InitializeComponent();
        // The binding has no explicit source, so it resolves against DataContext; TwoWay lets
        // window moves and resizes flow back into the view model, whose setter persists them.
        SetBinding(WindowBoundsHelper.BoundsProperty, new System.Windows.Data.Binding(nameof(ShellViewModel.MainWindowBounds)) { Mode = System.Windows.Data.BindingMode.TwoWay });
        Closed += ShellView_Closed;
    }

    private void ShellView_Closed(object sender, EventArgs e)
    {
        // Bounds are saved first, while the window state can still be read, and then the
        // dispatcher shutdown ends the UI message loop.
        WindowBoundsHelper.SaveWindowBounds(this);
        System.Windows.Application.Current.Dispatcher.InvokeShutdown();
    }

    private void ShellView_OnSourceInitialized(object sender, EventArgs e)
    {
        WindowInteropHelper helper = new(this);
        // The handle is valid here because SourceInitialized follows creation of the native
        // window; the null-conditional skips the hook when no HwndSource is found.
        HwndSource.FromHwnd(helper.Handle)?.AddHook(WindowProc);
    }

    private void ShellView_OnActivated(object sender, EventArgs e)
    {
        // The first activation runs the start-up (preferences, link, drive, connection); each one
        // applies the theme.
        if (DataContext is ShellViewModel shell)
        {
            shell.Activated = true;
        }
    }

    /// <summary>
    /// Returns zero for every message and sets handled only when the message's data was rewritten,
    /// so other messages keep their default handling.
    /// </summary>
    private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        switch (msg)
        {
            case 0x0024: // WM_GETMINMAXINFO
                WmGetMinMaxInfo(hwnd, lParam);
                handled = true;
                break;
            case Common.WM_WINDOWPOSCHANGING: // WM_WINDOWPOSCHANGING
                // This is a managed copy; edits reach Windows only through the StructureToPtr call
                // below.
                WINDOWPOS pos = (WINDOWPOS)Marshal.PtrToStructure(lParam, typeof(WINDOWPOS));
                // When flag bit 0x0002 is set, the message is left unchanged and unhandled.
                if (((int)pos.flags & 0x0002) != 0)
                {
                    return IntPtr.Zero;
                }

                HwndSource source = HwndSource.FromHwnd(hwnd);
                if (source == null)
                {
                    return IntPtr.Zero;
                }

                Window window = (Window)source.RootVisual;
                if (window == null)
                {
                    return IntPtr.Zero;
                }

                bool changedPos = false;

                // Example: with MinWidth 800 and a proposed cx of 640, cx becomes 800 and the
                // struct is written back.
                if (pos.cx < MinWidth)
                {
                    pos.cx = Convert.ToInt32(MinWidth);
                    changedPos = true;
                }

                if (pos.cy < MinHeight)
                {
                    pos.cy = Convert.ToInt32(MinHeight);
                    changedPos = true;
                }

                // Nothing was clamped, so the original struct stays untouched and the message is
                // not marked handled.
                if (!changedPos)
                {
                    return IntPtr.Zero;
                }

                Marshal.StructureToPtr(pos, lParam, true);
                handled = true;
                break;
        }

        return (IntPtr)0;
    }

    /// <summary>
    /// Maximized position is the working area's offset inside the monitor and maximized size is the
    /// working area's extent. Example: a 1920x1080 monitor with a 40-pixel taskbar at the bottom
    /// gives position (0,0) and size (1920,1040); with a 60-pixel taskbar on the left, position X
    /// becomes 60.
    /// </summary>
    private void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
    {
        Screen monitor = Screen.FromHandle(hwnd);
        System.Drawing.Rectangle workingArea = monitor.WorkingArea;
        System.Drawing.Rectangle monitorArea = monitor.Bounds;

        ScreenInfo screenInfo = new ScreenInfo();
        screenInfo.MaxPosition.X = Math.Abs(workingArea.Left - monitorArea.Left);
        screenInfo.MaxPosition.Y = Math.Abs(workingArea.Top - monitorArea.Top);

        screenInfo.MaxSize.X = Math.Abs(workingArea.Right - workingArea.Left);
        screenInfo.MaxSize.Y = Math.Abs(workingArea.Bottom - workingArea.Top);

        Marshal.StructureToPtr(screenInfo, lParam, true);
    }

    /// <summary>
    /// Field order mirrors the leading fields of the Win32 MINMAXINFO structure, since it is
    /// written over the start of that memory; reordering would put the values in the wrong slots.
    /// </summary>
    public struct ScreenInfo
    {
        public System.Drawing.Point ptReserved;
        public System.Drawing.Point MaxSize;
        public System.Drawing.Point MaxPosition;
    }
} // End of Class ShellView : Window

// Stand-in of ControlzEx.Standard's Win32 types for building and running the BrasaRio client without the
// vendor's library: WINDOWPOS laid out as Windows sends it with WM_WINDOWPOSCHANGING, and its flags.
using System;
using System.Runtime.InteropServices;

namespace ControlzEx.Standard
{
    [Flags]
    public enum SWP
    {
        NOSIZE = 0x0001
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPOS
    {
        public IntPtr hwnd;
        public IntPtr hwndInsertAfter;
        public int x;
        public int y;
        public int cx;
        public int cy;
        public SWP flags;
    }
}

using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace BrasaRio.Client.Code.Drive;

internal static class NativeMethods
{
    /// <summary>
    /// Sets the creation, last access and last write times of an open file (kernel32).
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool SetFileTime(SafeFileHandle hFile, ref long lpCreationTime, ref long lpLastAccessTime, ref long lpLastWriteTime);
}

using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading.Tasks;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;

namespace BrasaRio.Client.Helpers.DragDropFramework
{
    /// <summary>
    ///     The shell's IDataObjectAsyncCapability: lets the drop target pull the contents on a background thread.
    /// </summary>
    [ComImport]
    [Guid("3D8B0590-F691-11d2-8EA9-006097DF5BD4")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAsyncOperation
    {
        /// <summary>
        /// The methods keep the slot order of the native interface. COM calls them by position, so
        /// reordering, inserting or removing one breaks every caller.
        /// </summary>
        void SetAsyncMode([In] int fDoOpAsync);

        void GetAsyncMode([Out] out int pfIsOpAsync);

        void StartOperation([In] IBindCtx pbcReserved);

        void InOperation([Out] out int pfInAsyncOp);

        void EndOperation([In] int hResult, [In] IBindCtx pbcReserved, [In] uint dwEffects);
    }

    public sealed partial class VirtualFileDataObject
    {
        /// <summary>
        ///     One file or folder of a virtual file group: its name (a relative path for the contents of a folder), and
        ///     the contents loaded when the drop target asks for them.
        /// </summary>
        public class FileDescriptor
        {
            public string Name { get; set; }

            public bool IsFolder { get; set; }

            public long? Length { get; set; }

            public DateTime? ChangeTimeUtc { get; set; }

            public Func<Task<Stream>> StreamContents { get; set; }
        }

        /// <summary>
        ///     A read-only COM IStream over the stream a task hands back, awaited on the first access.
        /// </summary>
        private sealed class ManagedStream : IStream
        {
            private readonly Task<Stream> streamTask;

            public ManagedStream(Task<Stream> streamTask)
            {
                this.streamTask = streamTask;
            }

            /// <summary>
            /// Blocks the calling thread until the task completes. A task that yields null reads as
            /// an empty stream, and a faulted task rethrows its exception on every access.
            /// </summary>
            private Stream Stream => streamTask.GetAwaiter().GetResult() ?? System.IO.Stream.Null;

            public void Read(byte[] pv, int cb, IntPtr pcbRead)
            {
                int total = 0;
                int read;
                // A stream may hand back fewer bytes than asked; the shell takes a short read as the end.
                while (total < cb && (read = Stream.Read(pv, total, cb - total)) > 0)
                    total += read;
                // The caller may pass a null pointer for the count, so the count is written only
                // when a pointer is given.
                if (pcbRead != IntPtr.Zero)
                    Marshal.WriteInt32(pcbRead, total);
            }

            public void Write(byte[] pv, int cb, IntPtr pcbWritten)
            {
                throw new NotSupportedException();
            }

            public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
            {
                // The STREAM_SEEK values SET, CUR and END (0, 1, 2) match SeekOrigin.Begin,
                // Current and End, so the cast maps them directly.
                long position = Stream.Seek(dlibMove, (SeekOrigin)dwOrigin);
                if (plibNewPosition != IntPtr.Zero)
                    Marshal.WriteInt64(plibNewPosition, position);
            }

            public void SetSize(long libNewSize)
            {
                throw new NotSupportedException();
            }

            public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Nothing is ever written, so there is nothing to flush and the call succeeds.
            /// </summary>
            public void Commit(int grfCommitFlags)
            {
            }

            public void Revert()
            {
                throw new NotSupportedException();
            }

            public void LockRegion(long libOffset, long cb, int dwLockType)
            {
                throw new NotSupportedException();
            }

            public void UnlockRegion(long libOffset, long cb, int dwLockType)
            {
                throw new NotSupportedException();
            }

            public void Stat(out STATSTG pstatstg, int grfStatFlag)
            {
                // A stream that can't seek reports a size of 0. The name and the other fields stay
                // empty, and grfStatFlag is ignored.
                pstatstg = new STATSTG { type = 2 /* STGTY_STREAM */, cbSize = Stream.CanSeek ? Stream.Length : 0 };
            }

            public void Clone(out IStream ppstm)
            {
                throw new NotSupportedException();
            }
        }

        private static class NativeMethods
        {
            public const int S_OK = 0;
            /// <summary>
            /// These HRESULTs have the top bit set, so they need an unchecked cast. For example,
            /// 0x80040069 becomes a negative int.
            /// </summary>
            public const int DV_E_TYMED = unchecked((int)0x80040069);
            public const int DV_E_DVASPECT = unchecked((int)0x8004006B);
            public const int DV_E_CLIPFORMAT = unchecked((int)0x8004006A);

            /// <summary>
            /// A negative HRESULT is a failure. For example, DV_E_TYMED is negative here, while
            /// S_OK (0) and other non-negative codes count as success.
            /// </summary>
            public static bool SUCCEEDED(int hr) => hr >= 0;

            [DllImport("kernel32.dll")]
            public static extern IntPtr GlobalLock(IntPtr hMem);

            [DllImport("kernel32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool GlobalUnlock(IntPtr hMem);

            [DllImport("kernel32.dll")]
            public static extern IntPtr GlobalSize(IntPtr hMem);

            [DllImport("shell32.dll")]
            public static extern int SHCreateStdEnumFmtEtc(uint cfmt, FORMATETC[] afmt, out IEnumFORMATETC ppenumFormatEtc);

            /// <summary>
            ///     Which members of a FILEDESCRIPTOR hold values.
            /// </summary>
            [Flags]
            public enum FD : uint
            {
                CLSID = 0x00000001,
                SIZEPOINT = 0x00000002,
                ATTRIBUTES = 0x00000004,
                CREATETIME = 0x00000008,
                ACCESSTIME = 0x00000010,
                WRITESTIME = 0x00000020,
                FILESIZE = 0x00000040,
                PROGRESSUI = 0x00004000,
                LINKUI = 0x00008000,
                /// <summary>
                /// This flag occupies the top bit, which is why the enum is based on uint.
                /// </summary>
                UNICODE = 0x80000000
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct FILEGROUPDESCRIPTOR
            {
                /// <summary>
                /// In the native layout the FILEDESCRIPTOR array follows cItems directly. Only the
                /// count is declared here, so each descriptor must be read at an offset past it.
                /// </summary>
                public uint cItems;
            }

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct FILEDESCRIPTOR
            {
                public uint dwFlags;
                public Guid clsid;
                public int sizelcx;
                public int sizelcy;
                public int pointlx;
                public int pointly;
                public uint dwFileAttributes;
                public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
                public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
                public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
                /// <summary>
                /// The file size is split into 32-bit halves. For example, 5 GiB (0x1_4000_0000)
                /// gives a high part of 1 and a low part of 0x40000000.
                /// </summary>
                public uint nFileSizeHigh;
                public uint nFileSizeLow;

                /// <summary>
                /// A fixed 260 UTF-16 characters (520 bytes), terminator included, so a name can
                /// hold at most 259 characters.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
                public string cFileName;
            }
        }
    }
}

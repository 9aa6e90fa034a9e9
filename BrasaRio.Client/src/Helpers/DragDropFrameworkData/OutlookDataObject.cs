using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using IDataObject = System.Windows.IDataObject;

namespace BrasaRio.Client.Helpers.DragDropFrameworkData
{
    /// <summary>
    /// Reads virtual files (mails and attachments dragged or copied from Outlook, or any shell file
    /// group): their names from FileGroupDescriptorW and their contents, one per file, from
    /// FileContents. Other formats are read as the data object gives them.
    /// </summary>
    public class OutlookDataObject
    {
        private const string FileGroupDescriptorW = "FileGroupDescriptorW";
        private const string FileContents = "FileContents";

        private readonly IDataObject dataObject;

        public OutlookDataObject(IDataObject dataObject)
        {
            this.dataObject = dataObject;
        }

        /// <summary>
        /// The names of the files in the group, or an empty list when the data holds no group.
        /// </summary>
        public List<string> GetFileNames()
        {
            // Only a MemoryStream is read. A descriptor in any other form counts as no group.
            if (!dataObject.GetDataPresent(FileGroupDescriptorW) || !(dataObject.GetData(FileGroupDescriptorW) is MemoryStream descriptor))
                return new List<string>();

            return FileDescriptorReader.ReadFileNames(descriptor).ToList();
        }

        /// <summary>
        /// For FileContents, the contents of every file of the group (null when there is none).
        /// </summary>
        public object GetData(string format)
        {
            if (format != FileContents)
                return dataObject.GetData(format);

            // FileContents holds one entry per file, chosen by lindex. Only the COM interface
            // takes an lindex, so a data object without it gives no contents.
            if (!dataObject.GetDataPresent(FileContents) || !(dataObject is System.Runtime.InteropServices.ComTypes.IDataObject comDataObject))
                return null;

            // The number of entries is taken from the descriptor group, so each contents index
            // matches a file name by position.
            var count = GetFileNames().Count;
            if (count == 0)
                return null;

            var contents = new MemoryStream[count];
            for (var index = 0; index < count; index++)
                contents[index] = GetFileContents(comDataObject, index);

            return contents;
        }

        private static MemoryStream GetFileContents(System.Runtime.InteropServices.ComTypes.IDataObject comDataObject, int index)
        {
            // The source chooses either medium. A medium other than these two gives an empty
            // stream for that file.
            var format = new FORMATETC
            {
                cfFormat = (short)DataFormats.GetDataFormat(FileContents).Id,
                dwAspect = DVASPECT.DVASPECT_CONTENT,
                lindex = index,
                ptd = IntPtr.Zero,
                tymed = TYMED.TYMED_ISTREAM | TYMED.TYMED_HGLOBAL
            };
            // A failing HRESULT surfaces as an exception here, before the try. No medium is held
            // yet, and the whole GetData call fails.
            comDataObject.GetData(ref format, out STGMEDIUM medium);
            try
            {
                var result = new MemoryStream();
                if (medium.tymed == TYMED.TYMED_ISTREAM)
                {
                    // GetObjectForIUnknown takes a reference of its own, released in the finally.
                    // The medium's own reference is released by ReleaseStgMedium.
                    var stream = (IStream)Marshal.GetObjectForIUnknown(medium.unionmember);
                    var buffer = new byte[64 * 1024];
                    var readPointer = Marshal.AllocCoTaskMem(sizeof(int));
                    try
                    {
                        while (true)
                        {
                            // A read count of 0 marks the end of the stream.
                            stream.Read(buffer, buffer.Length, readPointer);
                            var read = Marshal.ReadInt32(readPointer);
                            if (read <= 0)
                                break;
                            result.Write(buffer, 0, read);
                        }
                    }
                    finally
                    {
                        Marshal.FreeCoTaskMem(readPointer);
                        Marshal.ReleaseComObject(stream);
                    }
                }
                else if (medium.tymed == TYMED.TYMED_HGLOBAL)
                {
                    var pointer = GlobalLock(medium.unionmember);
                    try
                    {
                        var bytes = new byte[(int)GlobalSize(medium.unionmember)];
                        Marshal.Copy(pointer, bytes, 0, bytes.Length);
                        result.Write(bytes, 0, bytes.Length);
                    }
                    finally
                    {
                        GlobalUnlock(medium.unionmember);
                    }
                }

                // Rewound so that readers start from the first byte, not from the end the writes
                // left.
                result.Position = 0;
                return result;
            }
            finally
            {
                // Frees the HGLOBAL or releases the stream on every path, including when copying
                // throws.
                ReleaseStgMedium(ref medium);
            }
        }

        [DllImport("ole32.dll")]
        private static extern void ReleaseStgMedium(ref STGMEDIUM pmedium);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GlobalUnlock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GlobalSize(IntPtr hMem);
    }
}

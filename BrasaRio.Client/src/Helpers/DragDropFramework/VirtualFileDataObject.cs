using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Models;
using Newtonsoft.Json;
using IDataObject = System.Runtime.InteropServices.ComTypes.IDataObject;

namespace BrasaRio.Client.Helpers.DragDropFramework
{
    /// <summary>
    ///     Virtual data object for Shell file group drags
    /// </summary>
    public sealed partial class VirtualFileDataObject : IDataObject, IAsyncOperation
    {
        /// <summary>
        /// HRESULT returned by all three advisory-connection members, which reject every request
        /// rather than tracking sinks.
        /// </summary>
        private const int OLE_E_ADVISENOTSUPPORTED = unchecked((int)0x80040003);

        /// <summary>
        /// Generic failure HRESULT, raised when the shell's standard format enumerator cannot be
        /// created.
        /// </summary>
        private const int E_FAIL = unchecked((int)0x80004005);

        /// <summary>
        /// Clipboard format ids are registered per process, and the shell format names are fixed
        /// strings; FORMATETC.cfFormat is a short, so each id is narrowed here once.
        /// </summary>
        private static readonly short FILECONTENTS = (short)DataFormats.GetDataFormat("FileContents").Id;

        /// <summary>
        /// Folder entries are published under this format, with lindex -1, instead of FileContents.
        /// </summary>
        private static readonly short FOLDERCONTENTS = (short)DataFormats.GetDataFormat("DragContext").Id;

        private static readonly short FILEDESCRIPTORW = (short)DataFormats.GetDataFormat("FileGroupDescriptorW").Id;

        private static readonly short PASTESUCCEEDED = (short)DataFormats.GetDataFormat("Paste Succeeded").Id;

        private static readonly short PERFORMEDDROPEFFECT = (short)DataFormats.GetDataFormat("Performed DropEffect").Id;

        private static readonly short PREFERREDDROPEFFECT = (short)DataFormats.GetDataFormat("Preferred DropEffect").Id;

        /// <summary>
        /// Entries are matched in insertion order, so the first entry for a format and index wins
        /// in GetDataEntry, while GetDropEffect reads the last one.
        /// </summary>
        private readonly List<DataObjectDrop> dataObjects = new List<DataObjectDrop>();

        /// <summary>
        /// Set while the shell reads file contents, so InOperation can report a transfer in
        /// progress.
        /// </summary>
        private bool inOperation;

        /// <summary>
        /// Kept apart from the list so that a later FileGroupDescriptorW replaces the earlier
        /// descriptor instead of adding a second one.
        /// </summary>
        private DataObjectDrop fileDescriptorsDataObject;

        /// <summary>
        ///     Initializes a new instance of the <see cref="VirtualFileDataObject" /> class.
        /// </summary>
        public VirtualFileDataObject()
        {
            // Asynchronous by default so the shell can pull streams on a background thread instead
            // of blocking the UI during a drop.
            IsAsynchronous = true;
        }

        /// <summary>
        ///     Gets or sets a value indicating whether this data object is opertating in asynchronous mode.
        /// </summary>
        /// <value><c>true</c> if this instance is asynchronous; otherwise, <c>false</c>.</value>
        public bool IsAsynchronous { get; set; }

        #region Public Properties

        /// <summary>
        ///     Gets or sets the paste succesful drop effect.
        /// </summary>
        /// <value>The drop effect.</value>
        public DragDropEffects? PasteSucceeded
        {
            get => GetDropEffect(PASTESUCCEEDED);

            set
            {
                System.Diagnostics.Trace.WriteLine($"PasteSucceeded set call, value:{value}");

                // A null value leaves any stored effect unchanged rather than clearing it.
                if (value.HasValue)
                    SetData(PASTESUCCEEDED, BitConverter.GetBytes((UInt32)value.Value));
            }
        }

        /// <summary>
        ///     Gets or sets the performed drop effect.
        /// </summary>
        /// <value>The drop effect.</value>
        public DragDropEffects? PerformedDropEffect
        {
            get => GetDropEffect(PERFORMEDDROPEFFECT);

            set
            {
                System.Diagnostics.Trace.WriteLine($"PerformedDropEffect set call, value:{value}");

                if (value.HasValue)
                    SetData(PERFORMEDDROPEFFECT, BitConverter.GetBytes((UInt32)value.Value));
            }
        }

        /// <summary>
        ///     Gets or sets the preferred drop effect.
        /// </summary>
        /// <value>The drop effect.</value>
        public DragDropEffects? PreferredDropEffect
        {
            get => GetDropEffect(PREFERREDDROPEFFECT);

            set
            {
                System.Diagnostics.Trace.WriteLine($"PreferredDropEffect set call, value:{value}");

                if (value.HasValue)
                    SetData(PREFERREDDROPEFFECT, BitConverter.GetBytes((UInt32)value.Value));
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Gets the drop effect.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns>The drop effect or null if not found.</returns>
        private DragDropEffects? GetDropEffect(short format)
        {
            System.Diagnostics.Trace.WriteLine($"GetDropEffect call, format:{format}");

            // The last match is used because every SetData call appends, so the newest value for a
            // format wins.
            DataObjectDrop dataObject = dataObjects.LastOrDefault(d => format == d.FORMATETC.cfFormat && DVASPECT.DVASPECT_CONTENT == d.FORMATETC.dwAspect && TYMED.TYMED_HGLOBAL == d.FORMATETC.tymed);
            if (dataObject != null)
            {
                Tuple<IntPtr, int> data = dataObject.GetData();
                if (NativeMethods.SUCCEEDED(data.Item2))
                {
                    IntPtr dataPointer = NativeMethods.GlobalLock(data.Item1);
                    if (IntPtr.Zero != dataPointer)
                    {
                        try
                        {
                            int length = NativeMethods.GlobalSize(dataPointer)
                                                      .ToInt32();
                            // Any global block that is not exactly 4 bytes is not treated as a
                            // DWORD effect, and null is returned.
                            if (sizeof(UInt32) == length)
                            {
                                byte[] destination = new byte[length];

                                Marshal.Copy(dataPointer, destination, 0, length);

                                return (DragDropEffects?)BitConverter.ToUInt32(destination, 0);
                            }
                        }
                        finally
                        {
                            NativeMethods.GlobalUnlock(data.Item1);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        ///     Converts the structure to a byte array
        /// </summary>
        /// <param name="source">The sourcestructure.</param>
        /// <returns>an array of <see cref="byte" /> representing the structure.</returns>
        private static IEnumerable<byte> StructureBytes(object source)
            //  Get structure size
        {
            // The size comes from the marshalled layout, not the managed one, so a FILEDESCRIPTOR
            // with its fixed-length name has a constant size.
            int size = Marshal.SizeOf(source.GetType());

            IntPtr pointer = Marshal.AllocHGlobal(size);
            byte[] destination = new byte[size];

            try
            {
                //  To byte array
                Marshal.StructureToPtr(source, pointer, false);
                Marshal.Copy(pointer, destination, 0, size);
            }

            finally
            {
                Marshal.FreeHGlobal(pointer);
            }

            return destination;
        }

        /// <summary>
        ///     Sets the data.
        /// </summary>
        /// <param name="dataFormat">The data format.</param>
        /// <param name="data">The data.</param>
        public void SetData(short dataFormat, IEnumerable<byte> data)
        {
            // The bytes are captured once, and each request below copies them into a new global
            // block that the receiver then owns.
            byte[] dataBytes = data as byte[] ?? data.ToArray();
            System.Diagnostics.Trace.WriteLine($"SetData call. data format:{dataFormat}, data:{dataBytes.Length}");

            if (dataFormat == FILEDESCRIPTORW)
            {
                // The existing entry object is retargeted instead of appended, so its list
                // position and FORMATETC stay the same.
                if (fileDescriptorsDataObject != null)
                {
                    // if IDataObject.SetData called on FILEDESCRIPTORW multiple times, only remember the latest one
                    fileDescriptorsDataObject.GetData = () =>
                    {
                        byte[] bytes = dataBytes.ToArray();

                        IntPtr pointer = Marshal.AllocHGlobal(bytes.Length);
                        Marshal.Copy(bytes, 0, pointer, bytes.Length);

                        return new Tuple<IntPtr, int>(pointer, 0);
                    };
                    return;
                }

                else
                    fileDescriptorsDataObject = new DataObjectDrop
                    {
                        FORMATETC = new FORMATETC
                        {
                            cfFormat = dataFormat,
                            ptd = IntPtr.Zero,
                            dwAspect = DVASPECT.DVASPECT_CONTENT,
                            lindex = -1,
                            tymed = TYMED.TYMED_HGLOBAL
                        },
                        GetData = () =>
                        {
                            byte[] bytes = dataBytes.ToArray();

                            IntPtr pointer = Marshal.AllocHGlobal(bytes.Length);
                            Marshal.Copy(bytes, 0, pointer, bytes.Length);

                            return new Tuple<IntPtr, int>(pointer, 0);
                        }
                    };

                // Only reached on the first descriptor, so the list holds at most one
                // FileGroupDescriptorW entry.
                dataObjects.Add(fileDescriptorsDataObject);
                return;
            }

            dataObjects.Add(
                            new DataObjectDrop
                            {
                                FORMATETC = new FORMATETC
                                {
                                    cfFormat = dataFormat,
                                    ptd = IntPtr.Zero,
                                    dwAspect = DVASPECT.DVASPECT_CONTENT,
                                    lindex = -1,
                                    tymed = TYMED.TYMED_HGLOBAL
                                },
                                GetData = () =>
                                {
                                    byte[] bytes = dataBytes.ToArray();

                                    IntPtr pointer = Marshal.AllocHGlobal(bytes.Length);
                                    Marshal.Copy(bytes, 0, pointer, bytes.Length);

                                    return new Tuple<IntPtr, int>(pointer, 0);
                                }
                            });
        }

        /// <summary>
        ///     Sets the data.
        /// </summary>
        /// <param name="dataFormat">The data format.</param>
        /// <param name="index">The index.</param>
        /// <param name="streamData">The stream getter.</param>
        /// <param name="isFolder">Whether the entry is a folder.</param>
        public void SetData(short dataFormat, int index, Func<Task<Stream>> streamData, bool isFolder)
        {
            // With a null getter no entry is added, so that item has no content to offer.
            if (streamData != null)
                dataObjects.Add(
                                new DataObjectDrop
                                {
                                    FORMATETC = new FORMATETC
                                    {
                                        cfFormat = isFolder ? FOLDERCONTENTS : dataFormat,
                                        ptd = IntPtr.Zero,
                                        dwAspect = DVASPECT.DVASPECT_CONTENT,
                                        lindex = isFolder ? -1 : index,
                                        tymed = TYMED.TYMED_ISTREAM
                                    },
                                    GetData = () =>
                                    {
                                        ManagedStream stream = null;

                                        Task<Stream> res = streamData();

                                        // A null task yields a zero stream pointer, which is still
                                        // returned with a success code.
                                        if (res != null)
                                            stream = new ManagedStream(res);

                                        // The stream is passed as a COM IStream pointer, and the
                                        // ManagedStream wraps the task so content loads only when
                                        // the shell reads it.
                                        return new Tuple<IntPtr, int>(stream != null ? Marshal.GetComInterfaceForObject(stream, typeof(IStream)) : IntPtr.Zero, 0);
                                    }
                                });
        }

        /// <summary>
        ///     Sets the file descriptors.
        /// </summary>
        /// <param name="sourceContext">The source context.</param>
        public void SetFileDescriptors(ListViewViewModel sourceContext)
        {
            List<FileDescriptor> fileDescriptorList = new List<FileDescriptor>();

            // ToList takes a snapshot so that changes to the selection during loading do not break
            // the enumeration.
            foreach (ListViewItemElement item in sourceContext.SelectedItems.ToList())
            {
                if (item.Type == Services.Models.ObjectType.Document)
                    fileDescriptorList.Add(new FileDescriptor
                                           {
                                               Name = item.Name,

                                               StreamContents = async () => { return await sourceContext.LoadFile(item); }
                                           });

                if (item.Type == Services.Models.ObjectType.Folder)
                {
                    // Folder children are loaded by blocking on Task.Run so the async call is not
                    // resumed on the calling thread while it waits. Their names are relative to the
                    // dragged folder's parent, so they start with the folder's own name.
                    foreach (Services.Models.ObjectDescriptor child in Task.Run(async () => { return await sourceContext.LoadFolderChildren(item); })
                                                                          .Result)
                        if (child.Type == Services.Models.ObjectType.Document)
                            fileDescriptorList.Add(new FileDescriptor
                                                   {
                                                       Name = child.Path.Substring(item.Path.ToString().TrimEnd('/').LastIndexOf('/') + 1), StreamContents = async () => { return await sourceContext.LoadFile(child); }
                                                   });

                        else
                            fileDescriptorList.Add(new FileDescriptor
                                                   {
                                                       Name = child.Path.Substring(item.Path.ToString().TrimEnd('/').LastIndexOf('/') + 1), IsFolder = true, StreamContents = async () => { return await Task.FromResult(Stream.Null); }
                                                   });
                }
            }

            SetData(fileDescriptorList.ToArray());
        }

        /// <summary>
        ///     Sets the data.
        /// </summary>
        /// <param name="fileDescriptors">The file descriptors.</param>
        public void SetData(IEnumerable<FileDescriptor> fileDescriptors)
        {
            FileDescriptor[] descriptors = fileDescriptors as FileDescriptor[] ?? fileDescriptors.ToArray();
            System.Diagnostics.Trace.WriteLine($"SetData call. fileDescriptors:{descriptors.Count()}");

            List<byte> fileGroupDescriptor = new List<byte>();

            // The header holds the item count and is followed directly by one FILEDESCRIPTOR per
            // item, in the same order as the content indexes below.
            fileGroupDescriptor.AddRange(StructureBytes(new NativeMethods.FILEGROUPDESCRIPTOR {cItems = (UInt32)descriptors.Length}));
            foreach (FileDescriptor fileDescriptor in descriptors)
            {
                NativeMethods.FILEDESCRIPTOR fd = new NativeMethods.FILEDESCRIPTOR
                                                  {
                                                      cFileName = fileDescriptor.Name, dwFileAttributes = (UInt32)(fileDescriptor.IsFolder ? FileAttributes.Directory : FileAttributes.Normal), dwFlags = (UInt32)(fileDescriptor.IsFolder ? NativeMethods.FD.ATTRIBUTES | NativeMethods.FD.PROGRESSUI : NativeMethods.FD.ATTRIBUTES | NativeMethods.FD.FILESIZE | NativeMethods.FD.PROGRESSUI)
                                                  };

                if (fileDescriptor.ChangeTimeUtc.HasValue)
                {
                    fd.dwFlags |= (UInt32)(NativeMethods.FD.CREATETIME | NativeMethods.FD.WRITESTIME);

                    // ToFileTime converts to UTC itself, so the ToLocalTime call does not shift
                    // the stored value.
                    long val = fileDescriptor.ChangeTimeUtc.Value.ToLocalTime().ToFileTime();
                    System.Runtime.InteropServices.ComTypes.FILETIME fileTime = new System.Runtime.InteropServices.ComTypes.FILETIME
                                    {
                                        dwLowDateTime = (int)( val & 0xFFFFFFFF), dwHighDateTime = (int)(val >> 32)
                                    };

                    fd.ftLastWriteTime = fd.ftCreationTime = fileTime;
                }

                if (fileDescriptor.Length.HasValue)
                {
                    fd.dwFlags |= (UInt32)NativeMethods.FD.FILESIZE;

                    fd.nFileSizeLow = (UInt32)(fileDescriptor.Length.Value & 0xFFFFFFFF);
                    fd.nFileSizeHigh = (UInt32)(fileDescriptor.Length.Value >> 32);
                }

                fileGroupDescriptor.AddRange(StructureBytes(fd));
            }

            // The descriptor is registered before the contents, so the enumerated formats list
            // FileGroupDescriptorW ahead of FileContents.
            SetData(FILEDESCRIPTORW, fileGroupDescriptor);

            int i = 0;
            foreach (FileDescriptor fileDescriptor in descriptors)
            {
                // i matches each descriptor's position in the group, which is the lindex the shell
                // asks for.
                SetData(FILECONTENTS, i, fileDescriptor.StreamContents, fileDescriptor.IsFolder);
                i++;
            }
        }

        #endregion

        #region Implementation of IDataObject

        /// <summary>
        ///     Creates a new advisory connection betweenm the data object and the advisory sink.
        /// </summary>
        /// <param name="pFormatetc">A <see cref="T:System.Runtime.InteropServices.ComTypes.FORMATETC" /> designating the format to be observed.</param>
        /// <param name="advf">One or more flags from the <see cref="T:System.Runtime.InteropServices.ComTypes.ADVF" /> enumeration.</param>
        /// <param name="adviseSink">The <see cref="T:System.Runtime.InteropServices.ComTypes.IAdviseSink" /> instance to receive notifications.</param>
        /// <param name="connection">When this method returns, contains a <see cref="T:System.Int32" /> value that identifies the connection in
        ///     the connection table. You can use this value later to delete the connection. If this value is zero, the connection was not
        ///     established.</param>
        /// <returns>
        ///     Never returns; advisory connections are not supported.
        /// </returns>
        int IDataObject.DAdvise(ref FORMATETC pFormatetc, ADVF advf, IAdviseSink adviseSink, out int connection)
        {
            // ThrowExceptionForHR always throws for this failure code, so the next line is never
            // reached.
            Marshal.ThrowExceptionForHR(OLE_E_ADVISENOTSUPPORTED);

            throw new NotImplementedException();
        }

        /// <summary>
        ///     Destroys a notification connection that had been previously established.
        /// </summary>
        /// <param name="connection">A <see cref="T:System.Int32" /> value that identifies a previously established connection.</param>
        void IDataObject.DUnadvise(int connection)
        {
            Marshal.ThrowExceptionForHR(OLE_E_ADVISENOTSUPPORTED);

            throw new NotImplementedException();
        }

        /// <summary>
        ///     Creates an object for enumerating the current advisory connections.
        /// </summary>
        /// <param name="enumAdvise">
        ///     When this method returns, contains an instance of <see cref="T:System.Runtime.InteropServices.ComTypes.IEnumSTATDATA" /> that
        ///     you can use to enumerate the current connections.
        /// </param>
        /// <returns>
        ///     Never returns; advisory connections are not supported.
        /// </returns>
        int IDataObject.EnumDAdvise(out IEnumSTATDATA enumAdvise)
        {
            Marshal.ThrowExceptionForHR(OLE_E_ADVISENOTSUPPORTED);

            throw new NotImplementedException();
        }

        /// <summary>
        ///     Creates an object that can be used to enumerate the formats supported by a data object.
        /// </summary>
        /// <param name="direction">
        ///     A value from the <see cref="T:System.Runtime.InteropServices.ComTypes.DATADIR" /> enumeration, to indicate if
        ///     the IEnumFORMATETC member should enumerate the formats that can be set or obtained.
        /// </param>
        /// <returns>
        ///     If the method succeeds an instance of <see cref="T:System.Runtime.InteropServices.ComTypes.IEnumFORMATETC" />.
        /// </returns>
        IEnumFORMATETC IDataObject.EnumFormatEtc(DATADIR direction)
        {
            System.Diagnostics.Trace.WriteLine("EnumFormatEtc call");

            if (direction == DATADIR.DATADIR_GET)
            {
                // SHCreateStdEnumFmtEtc is not called with an empty list; an empty object throws
                // instead.
                if (dataObjects.Count == 0)
                    throw new InvalidOperationException("VirtualFileDataObject requires at least one data object to enumerate.");

                if (NativeMethods.SUCCEEDED(NativeMethods.SHCreateStdEnumFmtEtc((UInt32)dataObjects.Count, dataObjects.Select(d => d.FORMATETC)
                                                                                                                       .ToArray(), out IEnumFORMATETC result)))
                    return result;

                Marshal.ThrowExceptionForHR(E_FAIL);
            }

            // Only DATADIR_GET is supported; enumerating settable formats throws.
            throw new NotImplementedException();
        }

        /// <summary>
        ///     Determines whether the data object is capable of rendering the data described in the
        ///     <see cref="T:System.Runtime.InteropServices.ComTypes.FORMATETC" /> structure.
        /// </summary>
        /// <param name="formatIn">A reference to a <see cref="T:System.Runtime.InteropServices.ComTypes.FORMATETC" /> structure that
        ///     defines the format, medium, and target device to use when passing the data.</param>
        /// <param name="formatOut">
        ///     When this method returns, contains a <see cref="T:System.Runtime.InteropServices.ComTypes.FORMATETC" /> structure that is logically
        ///     equivalent to formatIn but with the ptd member set to a null value.
        /// </param>
        /// <returns>
        ///     Never returns; the operation is not implemented.
        /// </returns>
        int IDataObject.GetCanonicalFormatEtc(ref FORMATETC formatIn, out FORMATETC formatOut)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        ///     Returns the data associated wtih a specific instance of the <see cref="T:System.Runtime.InteropServices.ComTypes.FORMATETC" />
        ///     structure.
        /// </summary>
        /// <param name="format">A reference to the <see cref="T:System.Runtime.InteropServices.ComTypes.FORMATETC" /> structure that defines
        ///     the format, medium, and target device to use when passing the data.</param>
        /// <param name="medium">
        ///     When this method returns, contains the <see cref="T:System.Runtime.InteropServices.ComTypes.STGMEDIUM" />
        ///     structure that indicates the storage medium containing the returned data.
        /// </param>
        void IDataObject.GetData(ref FORMATETC format, out STGMEDIUM medium)
        {
            medium = new STGMEDIUM();

            // If the format is not available, the medium stays empty and no HRESULT reaches the
            // caller.
            if (NativeMethods.SUCCEEDED(((IDataObject)this).QueryGetData(ref format)))
            {
                if (GetDataEntry(ref format, out DataObjectDrop dataEntry))
                {
                    // In synchronous mode, the first request for the descriptor marks the transfer
                    // as started.
                    if (IsAsynchronous == false && FILEDESCRIPTORW == dataEntry.FORMATETC.cfFormat && inOperation == false)
                        inOperation = true;

                    medium.tymed = dataEntry.FORMATETC.tymed;
                    Tuple<IntPtr, int> data = dataEntry.GetData();
                    if (NativeMethods.SUCCEEDED(data.Item2))
                    {
                        medium.unionmember = data.Item1;
                        return;
                    }
                }

                medium = new STGMEDIUM();
            }
        }

        /// <summary>
        ///     Returns the data associated with a specific instance of the <see cref="T:System.Runtime.InteropServices.ComTypes.FORMATETC" />
        ///     structure.
        /// </summary>
        /// <param name="format">A reference to the <see cref="T:System.Runtime.InteropServices.ComTypes.FORMATETC" /> structure that defines
        ///     the format, medium, and target device to use when passing the data.</param>
        /// <param name="medium">
        ///     When this method returns, contains the <see cref="T:System.Runtime.InteropServices.ComTypes.STGMEDIUM" />
        ///     structure that indicates the storage medium containing the returned data.
        /// </param>
        void IDataObject.GetDataHere(ref FORMATETC format, ref STGMEDIUM medium)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        ///     Determines whether the data object is capable of rendering the data described in the specified structure.
        /// </summary>
        /// <param name="format">A reference to the <see cref="T:System.Runtime.InteropServices.ComTypes.FORMATETC" /> structure that defines
        ///     the format, medium, and target device to use when passing the data.</param>
        /// <returns>
        ///     If the method succeeds, it returns S_OK. Otherwise, it returns an
        ///     error code.
        /// </returns>
        int IDataObject.QueryGetData(ref FORMATETC format)
        {
            // Any request that does not include the content aspect is rejected before the list is
            // searched.
            if (0 == ( (int)format.dwAspect & (int)DVASPECT.DVASPECT_CONTENT))
                return NativeMethods.DV_E_DVASPECT;

            int result = NativeMethods.DV_E_TYMED;

            lock (dataObjects)
            {
                for (int i = 0; i < dataObjects.Count; i++)
                {
                    FORMATETC fmt = dataObjects[i]
                            .FORMATETC;

                    // The tymed check comes first, so the error code reports the last mismatch
                    // found, either the medium or the format.
                    if (( (int)fmt.tymed & (int)format.tymed) > 0)
                    {
                        if (fmt.cfFormat == format.cfFormat)
                            return NativeMethods.S_OK;

                        result = NativeMethods.DV_E_CLIPFORMAT;
                    }

                    else
                        result = NativeMethods.DV_E_TYMED;
                }
            }

            System.Diagnostics.Trace.WriteLine($"QueryGetData call result:{result}");

            return result;
        }

        /// <summary>
        ///     Gets the format and the data associated with it.
        /// </summary>
        /// <param name="format">The format, medium, and target device to use when retrieving the data.</param>
        /// <param name="dataEntry">When this method returns, contains the retrieved format, medium, and target device.</param>
        /// <returns><c>true</c>, if the data object and the specified format and medium are found; <c>false</c>, otherwise.</returns>
        private bool GetDataEntry(ref FORMATETC format, out DataObjectDrop dataEntry)
        {
            lock (dataObjects)
            {
                foreach (DataObjectDrop dataObject in dataObjects)
                    if ((dataObject.FORMATETC.cfFormat == format.cfFormat)
                        && ( (int)dataObject.FORMATETC.dwAspect & (int)format.dwAspect) > 0
                        && ( (int)dataObject.FORMATETC.tymed & (int)format.tymed) > 0
                        && (dataObject.FORMATETC.lindex == format.lindex))
                    {
                        dataEntry = dataObject;
                        return true;
                    }
            }

            dataEntry = null;
            return false;
        }

        /// <summary>
        ///     Stores data in the data object according to format, medium, and release parameters.
        /// </summary>
        /// <param name="formatIn">A <see cref="T:System.Runtime.InteropServices.ComTypes.FORMATETC" /> structure that designates the data format.</param>
        /// <param name="medium">A <see cref="T:System.Runtime.InteropServices.ComTypes.STGMEDIUM" /> structure that designates the storage
        ///     medium in which the data is being passed.</param>
        /// <param name="release">true to specify that the data object called, which is the data object, owns the storage medium after the
        ///     call returns; otherwise, it is false.</param>
        void IDataObject.SetData(ref FORMATETC formatIn, ref STGMEDIUM medium, bool release)
        {
            System.Diagnostics.Trace.WriteLine($"IDataObject.SetData call. {DataFormats.GetDataFormat(formatIn.cfFormat).Name} {release}");

            bool done = false;

            // Only HGLOBAL content values are stored, which are what the shell uses to report drop
            // effects back.
            if ((DVASPECT.DVASPECT_CONTENT == formatIn.dwAspect) && (TYMED.TYMED_HGLOBAL == formatIn.tymed) && (medium.tymed == formatIn.tymed))
            {
                IntPtr dataPointer = NativeMethods.GlobalLock(medium.unionmember);
                if (IntPtr.Zero != dataPointer)
                {
                    try
                    {
                        int length = NativeMethods.GlobalSize(dataPointer)
                                                  .ToInt32();

                        byte[] data = new byte[length];

                        Marshal.Copy(dataPointer, data, 0, length);
                        SetData(formatIn.cfFormat, data);

                        done = true;
                    }

                    finally
                    {
                        NativeMethods.GlobalUnlock(medium.unionmember);
                    }
                }

                // When release is true this object owns the medium and frees it once the bytes are
                // copied.
                if (release)
                    Marshal.FreeHGlobal(medium.unionmember);
            }

            // In synchronous mode, the shell's Performed DropEffect report marks the end of the
            // transfer.
            if (IsAsynchronous == false && PERFORMEDDROPEFFECT == formatIn.cfFormat && inOperation)
                inOperation = false;

            // Any format that could not be stored raises an exception back to the shell.
            if (done == false)
                throw new NotImplementedException();
        }

        #endregion

        #region Implementation of IAsyncOperation

        void IAsyncOperation.SetAsyncMode(int fDoOpAsync)
        {
            System.Diagnostics.Trace.WriteLine("SetAsyncMode call");

            IsAsynchronous = fDoOpAsync != 0;
        }

        void IAsyncOperation.GetAsyncMode(out int pfIsOpAsync)
        {
            System.Diagnostics.Trace.WriteLine("GetAsyncMode call");

            // The shell reads any nonzero value as TRUE; -1 is VARIANT_TRUE.
            pfIsOpAsync = IsAsynchronous ? -1 : 0;
        }

        void IAsyncOperation.StartOperation(IBindCtx pbcReserved)
        {
            System.Diagnostics.Trace.WriteLine("StartOperation call");

            inOperation = true;
        }

        void IAsyncOperation.InOperation(out int pfInAsyncOp)
        {
            System.Diagnostics.Trace.WriteLine("InOperation call");

            pfInAsyncOp = inOperation ? -1 : 0;
        }

        void IAsyncOperation.EndOperation(int hResult, IBindCtx pbcReserved, uint dwEffects)
        {
            System.Diagnostics.Trace.WriteLine("EndOperation call");

            inOperation = false;
        }

        #endregion

        public void SetOriginalData(string format, List<string> items)
        {
            System.Diagnostics.Trace.WriteLine("SetOriginalData call. format:" + format);

            short dataFormat = (short)DataFormats.GetDataFormat(format)
                                                 .Id;
            // Each item is written as UTF-8 followed by a newline, with no terminator and no
            // byte-order mark.
            byte[] dataBytes = items.SelectMany(s => new UTF8Encoding().GetBytes(s + Environment.NewLine))
                                    .ToArray();

            SetData(dataFormat, dataBytes);
        }

        public void SetProviderData(string format, object data)
        {
            System.Diagnostics.Trace.WriteLine("SetProviderData call. format:" + format);

            short dataFormat = (short)DataFormats.GetDataFormat(format)
                                                 .Id;
            // The data is serialized to JSON and sent as UTF-8; the drop consumers read this
            // payload back as UTF-8.
            byte[] dataBytes = new UTF8Encoding().GetBytes(JsonConvert.SerializeObject(data));

            SetData(dataFormat, dataBytes);
        }
    }
}

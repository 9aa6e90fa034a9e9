/*
 * Exposes a remote document store as a Dokan drive by mirroring it into a local folder. Each Dokan
 * name is resolved two ways. GetFullPath maps it to a local path for the real disk I/O, and
 * FindItem walks an in-memory tree rooted at root, whose children LoadItems builds by merging
 * server Browse results (cached per folder and cleared every minute) with what is on disk.
 * CreateFile uses both views: for a remote document opened for data, it first checks the document
 * out or downloads it through CheckoutOrDownload, then stores a FileStream in info.Context.
 * ReadFile, WriteFile, FlushFileBuffers, SetEndOfFile and LockFile then work on that stream, while
 * Cleanup or CloseFile dispose it. DeleteFile and DeleteDirectory only validate, and Cleanup
 * performs the deletion when DeletePending is set; missedFiles remembers which paths have already
 * been fetched.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using BrasaRio.Client.Helpers;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Preferences;
using BrasaRio.Services.Models.Version;
using BrasaRio.WebDavClient.Models;
using DokanNet;
using Serilog;
using FileAccess = DokanNet.FileAccess;

namespace BrasaRio.Client.Code.Drive;

/// <summary>
/// This class implements methods of <see cref="IDokanOperations"/> interface.
/// <remarks>
/// More information about coding Dokany filesystem could be found here:
/// https://github.com/dokan-dev/dokany/wiki
/// </remarks>
/// </summary>
internal class DokanOperations : IDokanOperations
{
    /// <summary>
    /// Access bits that CreateFile counts as touching file data. Any one of them sets readAccess,
    /// which opens a FileStream and downloads a remote document that has no local copy. The set
    /// includes write and attribute bits, so a request for only WriteAttributes also counts as read
    /// access. A request for only ReadAttributes or Synchronize matches none of them, so no stream
    /// is opened.
    /// </summary>
    private const FileAccess DataAccess
        = FileAccess.ReadData
          | FileAccess.WriteData
          | FileAccess.AppendData
          | FileAccess.Execute
          | FileAccess.WriteAttributes
          |FileAccess.GenericExecute
          | FileAccess.GenericWrite
          | FileAccess.GenericRead;

    /// <summary>
    /// Access bits that need a writable stream and, for a remote document, a check out first.
    /// Delete is included, so opening a remote document for deletion also goes through check out.
    /// CreateFile ORs these bits into every CreateNew request.
    /// </summary>
    private const FileAccess DataWriteAccess
        = FileAccess.WriteData
          | FileAccess.AppendData
          | FileAccess.Delete
          | FileAccess.GenericWrite;

    /// <summary>
    /// Status that CheckoutOrDownload returns when the document is already checked out by someone
    /// other than the current user. CreateFile then fails the open with it.
    /// </summary>
    private const NtStatus FileCheckedOut = (NtStatus)0xC0000901;

    /// <summary>
    /// Status that CheckoutOrDownload returns when downloading a document throws
    /// AccessViolationException. It is always accompanied by the quota notification.
    /// </summary>
    private const NtStatus QuotaExceeded = (NtStatus)0xC0000044;
    
    /// <summary>
    /// Supplies the logging level read once in the constructor, plus the admin flag and user name
    /// that LoadItems uses to build the Home listing.
    /// </summary>
    private readonly IContext context;
    private readonly ILogger logger;
    private readonly IFoldersService folderService;
    private readonly IVersionService versionService;
    private readonly IFileSystemHelper fileSystemHelper;
    /// <summary>
    /// Used only by ShowDownloadQuotaMessage to bring the application window forward before the
    /// quota message appears.
    /// </summary>
    private readonly AppWindowHelper appWindowHelper;
    private readonly INotificationHelper notificationHelper;
    /// <summary>
    /// Fixed at construction. When false, the per-call start, end and argument messages are neither
    /// built nor logged. TraceWarning and TraceException still log in every case.
    /// </summary>
    private readonly bool traceEnabled;
    /// <summary>
    /// Top node of the tree that FindItem walks. Its empty name means path segments are matched
    /// starting from its children. Its children come from LoadChildren, which gives it the
    /// synthetic Contents and Home entries.
    /// </summary>
    private readonly FileSystemElement<ListViewItem> root;
    /// <summary>
    /// Full local paths for which a check out or download has already been attempted. Access is
    /// guarded by locking the set itself. No code in this class removes an entry, so a path that is
    /// recorded is not fetched again, even when the earlier attempt failed.
    /// </summary>
    private readonly HashSet<string> missedFiles = new ();
    /// <summary>
    /// Server Browse results keyed by the folder path string. LoadItems reads and fills it under
    /// lockObj, and the timer set up in the constructor empties it. The stored lists are the same
    /// objects LoadItems later edits in place when it copies local sizes and times into them.
    /// </summary>
    private readonly Dictionary<string, List<ListViewItem>> browseCache = new();
    /// <summary>
    /// Guards browseCache only. missedFiles uses its own lock, and open streams are locked
    /// individually in ReadFile and WriteFile.
    /// </summary>
    private readonly object lockObj = new();
    
    /// <summary>
    /// Initializes a new instance of the <see cref="BrasaRio.Client.Code.Drive.DokanOperations"/> class
    /// </summary>
    public DokanOperations(
        IContext context, ILogger logger, IFoldersService folderService, IVersionService versionService,
        AppWindowHelper appWindowHelper, INotificationHelper notificationHelper, IFileSystemHelper fileSystemHelper)
    {
        // Full logging turns on per-call tracing. Any other LoggingType leaves only warnings and
        // exceptions.
        traceEnabled = (context.LoggingType == LoggingType.Full);
        this.context = context;
        this.logger = logger;
        this.folderService = folderService;
        this.versionService = versionService;
        this.fileSystemHelper = fileSystemHelper;
        this.appWindowHelper = appWindowHelper;
        this.notificationHelper = notificationHelper;

        // The root node carries the root descriptor path. It is created with false as its third
        // argument, the same value LoadItems passes for server entries, and it uses LoadChildren
        // as its child loader.
        root = new FileSystemElement<ListViewItem>(string.Empty, new ListViewItem{
            Path = BrasaRio.Services.Constants.ObjectDescriptors.Root.Path}, false, LoadChildren);
        
        // Flush cache every minute
        Observable.Interval(TimeSpan.FromSeconds(60)).Subscribe(x =>
        {
            // The interval callback runs on a timer thread while Dokan callbacks may be reading or
            // filling the cache, so clearing it takes the same lock LoadItems uses.
            lock (lockObj)
            {
                browseCache.Clear();
            }
        });
    }

    /// <summary>
    /// <see>
    ///     <cref>IDokanOperations.CreateFile</cref>
    /// </see>
    /// </summary>
    public NtStatus CreateFile(
        string fileName, FileAccess access, FileShare share, FileMode mode,
        FileOptions options, FileAttributes attributes, IDokanFileInfo info)
    {
        // CreateFile starts from Success and lets each branch below overwrite the result. It
        // consults both the local disk, through fullPath, and the server tree, through item.
        NtStatus result = DokanResult.Success;
        const string name = nameof(CreateFile);
        Stopwatch watch = null;
        if (traceEnabled)
        {
            // The argument message is assembled only when tracing is on, so untraced calls pay no
            // formatting cost.
            StringBuilder messageBuilder = new StringBuilder();
            TraceFileName(messageBuilder, fileName);
            messageBuilder.Append($", File Access: {access}, File Share: {share}, File Mode: {mode}, File Options: {options}, File Attributes: {attributes}");
            TraceFileInfo(messageBuilder, info);
            watch = TraceStart(name, messageBuilder);
        }
        
        try
        {
            string fullPath = GetFullPath(fileName);
            FileSystemElement<ListViewItem> item  = FindItem(fileName);

            // A tree entry counts as versioned only if it exists on the server side, meaning it
            // was not added as a disk-only entry. Both flags are false when FindItem finds
            // nothing. Disk state is checked first throughout, and these flags serve as the
            // fallback.
            bool isVersionedFile = item != null && !item.IsLocal && item.Information.Type == ObjectType.Document;
            bool isVersionedFolder = item != null && !item.IsLocal && item.Information.Type != ObjectType.Document;

            bool pathExists = Directory.Exists(fullPath);
            bool fileExists = File.Exists(fullPath);
            
            // Creating a new file is treated as writing. This guarantees that the stream opened
            // further down is ReadWrite, and since DataAccess overlaps these bits, readAccess
            // becomes true as well.
            if (mode == FileMode.CreateNew)
            {
                access |= DataWriteAccess;
            }

            // A path that File.Exists reports but that carries the Directory attribute is handled
            // as a directory for the rest of the call.
            if (fileExists && File.GetAttributes(fullPath).HasFlag(FileAttributes.Directory))
            {
                TraceWarning(
                    name,
                    "File with directory attribute");
                pathExists = true;
                fileExists = false;
            }
            
            // Dokan asked for a directory, so only CreateNew and Open are handled.
            if (info.IsDirectory)
            {
                switch (mode)
                {
                    // Conflicts are checked in order: local directory, local file, remote
                    // document, remote folder. A remote document gives NotADirectory rather than
                    // AlreadyExists. The local directory is created only when none of these exist.
                    case FileMode.CreateNew:
                        if (pathExists)
                        {
                            result = DokanResult.AlreadyExists;
                        }
                        else if (fileExists)
                        {
                            result = DokanResult.AlreadyExists;
                        }
                        else if (isVersionedFile)
                        {
                            result = DokanResult.NotADirectory;
                        }
                        else if (isVersionedFolder)
                        {
                            result = DokanResult.AlreadyExists;
                        }
                        else
                        {
                            Directory.CreateDirectory(fullPath);
                        }
                        
                        break;
                    // An existing local directory opens with no further work. A folder known only
                    // from the server is created as an empty local directory, so later disk-based
                    // calls such as GetFileSecurity and DeleteDirectory find it.
                    case FileMode.Open:
                        if (pathExists) { }
                        else if (fileExists)
                        {
                            result = DokanResult.NotADirectory;
                        }
                        else if (isVersionedFile)
                        {
                            result = DokanResult.NotADirectory;
                        }
                        else if (isVersionedFolder)
                        {
                            Directory.CreateDirectory(fullPath);
                        }
                        else
                        {
                            result = DokanResult.PathNotFound;
                        }

                        break;
                    // Any other mode for a directory, for example OpenOrCreate, is only logged.
                    // The call returns Success without creating anything.
                    default:
                        TraceWarning(name, $"Unsupported file mode {mode} for directory");
                        break;
                }
            }
            else
            {
                // Both flags are computed after the CreateNew adjustment. Example: access
                // GenericRead gives readAccess true and writeAccess false, while
                // GenericRead|WriteData makes both true.
                bool readAccess =  (access & DataAccess) != 0;
                bool writeAccess = (access & DataWriteAccess) != 0;

                // Set only for modes that fail when the file is absent. Create and OpenOrCreate
                // leave it false, so the FileStream below may create the file.
                bool requiredExists = false;
                
                switch (mode)
                {
                    // CreateNew fails if the name is taken either on disk or on the server,
                    // whether as a file or a folder.
                    case FileMode.CreateNew:
                        if (fileExists || pathExists)
                        {
                            result = DokanResult.AlreadyExists;
                        }
                        else if (isVersionedFile || isVersionedFolder)
                        {
                            result =  DokanResult.AlreadyExists;
                        }
                        break;
                    case FileMode.Open:
                    case FileMode.Truncate:
                    case FileMode.Append:
                        requiredExists = true;
                        break;
                }

                // The rest of the file branch runs only when no conflict has been found.
                if (result == DokanResult.Success)
                {
                    // The name is a directory even though Dokan did not ask for one. This happens
                    // either because it exists locally or because the server has a folder there.
                    if (pathExists || isVersionedFolder)
                    {
                        if (pathExists)
                        {
                            // An existing local directory opened with a data bit plus Delete but
                            // without Synchronize is refused. Any other open of it succeeds with
                            // no stream, leaving Context null.
                            if (readAccess
                                && ((access & FileAccess.Delete) == FileAccess.Delete)
                                && ((access & FileAccess.Synchronize) != FileAccess.Synchronize))
                            {
                                result = DokanResult.AccessDenied;
                            }
                        }
                        else
                        {
                            // A server-only folder is created on disk, and IsDirectory is switched
                            // on so Dokan treats the handle as a directory. The placeholder
                            // context is not a FileStream, so ReadFile and WriteFile only log an
                            // unsupported context for it.
                            Directory.CreateDirectory(fullPath);
                            info.IsDirectory = true;
                            info.Context = new object();
                        }
                    }
                    else
                    {
                        // A missing local file passes only if it is a remote document not yet in
                        // missedFiles. Example: the first Open of a remote report.txt with no
                        // local copy goes on to CheckoutOrDownload; after the path is recorded, an
                        // Open while the local copy is still absent returns FileNotFound.
                        if (requiredExists && !fileExists)
                        {
                            lock (missedFiles)
                            {
                                if (!isVersionedFile || missedFiles.Contains(fullPath))
                                {
                                    result = DokanResult.FileNotFound;
                                }
                            }
                        }
                        
                        // Metadata-only opens get no stream, and Context stays null. ReadFile and
                        // WriteFile then open a short-lived stream by path.
                        if (result == DokanResult.Success && (readAccess || writeAccess))
                        {
                            if (isVersionedFile)
                            {
                                // The document is fetched before the FileStream is created, so
                                // that FileMode.Open finds the local copy. A failure status here
                                // skips opening the stream.
                                result = CheckoutOrDownload(fullPath, fileExists, item, writeAccess);
                            }
                         
                            if (result == DokanResult.Success)
                            {
                                // The stream stays in info.Context until Cleanup, CloseFile or
                                // MoveFile disposes it. It is read-only only when no write bit was
                                // requested, uses a 32768-byte buffer, and passes Dokan's share
                                // mode and options through unchanged.
                                info.Context = new FileStream(
                                    fullPath, mode,
                                    readAccess && !writeAccess
                                        ? System.IO.FileAccess.Read
                                        : System.IO.FileAccess.ReadWrite,
                                    share, 32768, options);
                            }
                        }
                    }
                }
            }
        }
        catch (UnauthorizedAccessException)
        {
            // A stream already stored in the context is disposed and cleared, so a failed open
            // does not keep the file handle alive.
            if (info.Context is FileStream fileStream)
            {
                fileStream.Dispose();
                info.Context = null;
            }

            result = DokanResult.AccessDenied;
        }
        catch (DirectoryNotFoundException)
        {
            result = DokanResult.PathNotFound;
        }
        catch (Exception e)
        {
            // For any other failure, the HRESULT is taken from the exception. The single value
            // listed in the switch maps to SharingViolation, and everything else maps to Error.
            int hr = Marshal.GetHRForException(e);
            TraceException(name, e);
            result = hr switch
                {
                    -2147024864 => DokanResult.SharingViolation,
                    _ => DokanResult.Error,
                };
        }

        // Every path through CreateFile, including each catch, ends here, so the end trace always
        // carries the final status.
        if (traceEnabled)
        {
            TraceEnd(name, watch, result);
        }

        return result;
    }

    /// <summary>
    /// Checks items state and proceed with check out or item download
    /// </summary>
    private NtStatus CheckoutOrDownload(string fullPath, bool fileExists, FileSystemElement<ListViewItem> item, bool writeAccess)
    {
        // The outcome depends on writeAccess and whether a local copy exists. Write with a copy
        // checks the check-out state. Write without a copy checks out unless the path is recorded.
        // Read without a copy downloads unless the path is recorded. Read with a copy does
        // nothing.
        NtStatus result = DokanResult.Success;
        try
        {
            if (writeAccess)
            {
                if (fileExists)
                {
                    // A document already checked out to the current user only needs its ReadOnly
                    // flag removed, so the ReadWrite FileStream can open. One checked out to
                    // anyone else is refused with FileCheckedOut.
                    if (item.Information.IsCheckedOut)
                    {
                        if (item.Information.CheckedOutToMe)
                        {
                            CorrectAttributes(fullPath);
                        }
                        else
                        {
                            result = FileCheckedOut;
                        }
                    }
                    else
                    {
                        // Dokan callbacks are synchronous, so the asynchronous check out is waited
                        // on here. After it, ReadOnly is cleared. If the server reports changed
                        // objects, the parent's children are dropped so that FindItem reloads
                        // their state. The path is then recorded.
                        VersionResult versionResult = versionService.CheckOut(new List<ObjectDescriptor> { item.Information }, null, null, null, true).GetAwaiter().GetResult();
                        CorrectAttributes(fullPath);
                        if (versionResult.ChangedObjects.Count > 0)
                        {
                            RefreshFileDirectory(fullPath);
                        }
                        lock (missedFiles)
                        {
                            missedFiles.Add(fullPath);
                        }
                    }
                }
                else
                {
                    // The membership test and the later insertion use separate lock sections, so
                    // the service call below runs without holding the lock.
                    bool missed;
                    lock (missedFiles)
                    {
                        missed = missedFiles.Contains(fullPath);
                    }
                    if (!missed)
                    {
                        // These are the same steps as for a document that already has a local
                        // copy, applied to one with none yet. An already recorded path is skipped,
                        // and Success is returned without another check out.
                        VersionResult versionResult = versionService.CheckOut(new List<ObjectDescriptor> { item.Information }, null, null, null, true).GetAwaiter().GetResult();
                        CorrectAttributes(fullPath);
                        if (versionResult.ChangedObjects.Count > 0)
                        {
                            RefreshFileDirectory(fullPath);
                        }
                        lock (missedFiles)
                        {
                            missedFiles.Add(fullPath);
                        }
                    }
                }
            }
            else if (!fileExists)
            {
                bool missed;
                lock (missedFiles)
                {
                    missed = missedFiles.Contains(fullPath);
                }
                if (!missed)
                {
                    try
                    {
                        // The download is awaited synchronously. The AccessViolationException it
                        // throws is treated as an exhausted download quota.
                        versionService.SyncDocument(item.Information).GetAwaiter().GetResult();
                    }
                    catch (AccessViolationException)
                    {
                        result = QuotaExceeded;
                    }
                    
                    // The path is recorded even when the download failed. Example: the first open
                    // hits the quota and returns QuotaExceeded; a second open of the same path
                    // gets FileNotFound from CreateFile without contacting the server.
                    lock (missedFiles)
                    {
                        missedFiles.Add(fullPath);
                    }
                    // The notification is raised after the missedFiles lock is released.
                    if (result == QuotaExceeded)
                    {
                        ShowDownloadQuotaMessage();
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Any other failure in the check out, download or attribute change becomes a generic
            // Error. The exception is logged under this method's name.
            result = DokanResult.Error;
            TraceException(nameof(CheckoutOrDownload), e);
        }

        return result;
    }

    /// <summary>
    /// Calls notification manager to display info message about exceeded quota 
    /// </summary>
    private void ShowDownloadQuotaMessage()
    {
        // The UI work is queued on a pool thread, so the Dokan callback returns without waiting
        // for the UI thread. Dispatcher.Invoke then runs both calls on the UI thread, bringing the
        // window forward before the message. A null Dispatcher skips them.
        Task.Run(() =>
        {
            Application.Current.Dispatcher?.Invoke(() =>
            {
                appWindowHelper.BringBrasaRioToFront();
                notificationHelper.ShowDownloadQuotaMessage();
            });
        });
    }

    /// <summary>
    /// <see>
    ///     <cref>IDokanOperations.GetFileInformation</cref>
    /// </see>
    /// </summary>
    public NtStatus GetFileInformation(string fileName, out FileInformation fileInfo, IDokanFileInfo info)
    {
        // GetFileInformation answers from the local disk first and falls back to the server tree
        // only when neither a file nor a directory exists locally.
        NtStatus result = DokanResult.Success;
        const string name = nameof(GetFileInformation);
        fileInfo = default;
        Stopwatch watch = null;
        if (traceEnabled)
        {
            StringBuilder messageBuilder = new StringBuilder();
            TraceFileName(messageBuilder, fileName);
            TraceFileInfo(messageBuilder, info);
            watch = TraceStart(name, messageBuilder);
        }

        try
        {
            string fullPath = GetFullPath(fileName);

            if (File.Exists(fullPath))
            {
                FileInfo fileSystemInfo = new FileInfo(fullPath);

                DateTime now = DateTime.Now;
                
                // A file written less than 10 seconds ago, measured in local time, triggers a
                // reload of its folder's children so the tree reflects the new size and time.
                // Example: a file written 4 seconds ago causes a refresh, while one written 15
                // seconds ago does not.
                if (now.Subtract(fileSystemInfo.LastWriteTime) < TimeSpan.FromSeconds(10))
                {
                    // The Dokan-style name is passed here, not fullPath, because
                    // RefreshFileDirectory resolves its argument through FindItem.
                    RefreshFileDirectory(fileName);
                }
                
                fileInfo = new FileInformation
                {
                    FileName = fileName,
                    Attributes = fileSystemInfo.Attributes,
                    CreationTime = fileSystemInfo.CreationTime,
                    LastAccessTime = fileSystemInfo.LastAccessTime,
                    LastWriteTime = fileSystemInfo.LastWriteTime,
                    Length = fileSystemInfo.Length,
                };
            }
            else if (Directory.Exists(fullPath))
            {
                // Directories always report a length of 0.
                DirectoryInfo directoryInfo = new DirectoryInfo(fullPath);

                fileInfo = new FileInformation
                {
                    FileName = fileName,
                    Attributes = directoryInfo.Attributes,
                    CreationTime = directoryInfo.CreationTime,
                    LastAccessTime = directoryInfo.LastAccessTime,
                    LastWriteTime = directoryInfo.LastWriteTime,
                    Length = 0,
                };
            }
            else
            {
                // With nothing on disk, only documents are answered from the tree. Example: a
                // server-only folder that CreateFile has not yet created locally returns
                // FileNotFound here.
                FileSystemElement<ListViewItem> item  = FindItem(fileName);

                if (item != null && item.Information.Type == ObjectType.Document)
                {
                    // The size and time then come from the item's WebDAV tags, as
                    // CreateFileInformation reads them.
                    fileInfo = CreateFileInformation(item);
                }
                else
                {
                    TraceWarning(name, "Attempt to get file information on missing file");
                    result = DokanResult.FileNotFound;
                }
            }
        }
        catch (Exception e)
        {
            TraceException(name, e);
            result = DokanResult.Error;
        }

        if (traceEnabled)
        {
            TraceEnd(name, watch, result);
        }

        return result;
    }

    /// <summary>
    /// <see>
    ///     <cref>IDokanOperations.SetFileAttributes</cref>
    /// </see>
    /// </summary>
    public NtStatus SetFileAttributes(string fileName, FileAttributes attributes, IDokanFileInfo info)
    {
        NtStatus result = DokanResult.Success;
        const string name = nameof(SetFileAttributes);
        Stopwatch watch = null;
        if (traceEnabled)
        {
            StringBuilder messageBuilder = new StringBuilder();
            TraceFileName(messageBuilder, fileName);
            messageBuilder.Append($", File Attributes: {attributes}");
            TraceFileInfo(messageBuilder, info);
            watch = TraceStart(name, messageBuilder);
        }

        try
        {
            // A zero attribute value is skipped, leaving the file's attributes unchanged and
            // returning Success.
            if (attributes != 0)
            {
                // The change is made by path, so it works without an open stream. The catch blocks
                // below map missing files and folders to their own statuses.
                File.SetAttributes(GetFullPath(fileName), attributes);
            }
        }
        catch (UnauthorizedAccessException)
        {
            result = DokanResult.AccessDenied;
        }
        catch (FileNotFoundException)
        {
            result = DokanResult.FileNotFound;
        }
        catch (DirectoryNotFoundException)
        {
            result = DokanResult.PathNotFound;
        }
        catch (Exception e)
        {
            TraceException(name, e);
            result = DokanResult.Error;
        }

        if (traceEnabled)
        {
            TraceEnd(name, watch, result);
        }

        return result;
    }

    /// <summary>
    /// <see>
    ///     <cref>IDokanOperations.SetFileTime</cref>
    /// </see>
    /// </summary>
    public NtStatus SetFileTime(string fileName, DateTime? creationTime, DateTime? lastAccessTime, DateTime? lastWriteTime, IDokanFileInfo info)
    {
        NtStatus result = DokanResult.Success;
        const string name = nameof(SetFileTime);
        Stopwatch watch = null;
        if (traceEnabled)
        {
            StringBuilder messageBuilder = new StringBuilder();
            TraceFileName(messageBuilder, fileName);
            if (creationTime.HasValue)
            {
                messageBuilder.Append($", Creation Time: {creationTime}");
            }

            if (lastAccessTime.HasValue)
            {
                messageBuilder.Append($", Last Access Time: {lastAccessTime}");
            }

            if (lastWriteTime.HasValue)
            {
                messageBuilder.Append($", Last Write Time: {lastWriteTime}");
            }

            TraceFileInfo(messageBuilder, info);
            watch = TraceStart(name, messageBuilder);
        }

        try
        {
            // With an open stream, the times are set through the handle already held rather than
            // by reopening the file by path.
            if (info.Context is FileStream stream)
            {
                // A time that is not supplied is passed as 0.
                long ftCreationTime = creationTime?.ToFileTime() ?? 0;
                long ftLastAccessTime = lastAccessTime?.ToFileTime() ?? 0;
                long ftLastWriteTime = lastWriteTime?.ToFileTime() ?? 0;
                if (!NativeMethods.SetFileTime(
                        stream.SafeFileHandle, ref ftCreationTime,
                        ref ftLastAccessTime, ref ftLastWriteTime))
                {
                    // A failed native call is turned into an exception, which the catch blocks
                    // below map to a status.
                    throw Marshal.GetExceptionForHR(Marshal.GetLastWin32Error());
                }
            }
            else
            {
                string fullPath = GetFullPath(fileName);

                // Without a stream, only the times actually supplied are applied, one call each.
                if (File.Exists(fullPath))
                {
                    if (creationTime.HasValue)
                    {
                        File.SetCreationTime(fullPath, creationTime.Value);
                    }

                    if (lastAccessTime.HasValue)
                    {
                        File.SetLastAccessTime(fullPath, lastAccessTime.Value);
                    }

                    if (lastWriteTime.HasValue)
                    {
                        File.SetLastWriteTime(fullPath, lastWriteTime.Value);
                    }
                }
                else
                {
                    // Only files are handled by path. A directory, whose context is never a
                    // FileStream, ends here with FileNotFound.
                    result = DokanResult.FileNotFound;
                    TraceWarning(name, "Attempt set time on missed file");
                }
            }
        }
        catch (UnauthorizedAccessException)
        {
            result = DokanResult.AccessDenied;
        }
        catch (FileNotFoundException)
        {
            result = DokanResult.FileNotFound;
        }
        catch (Exception e)
        {
            TraceException(name, e);
            result = DokanResult.Error;
        }

        if (traceEnabled)
        {
            TraceEnd(name, watch, result);
        }

        return result;
    }

    /// <summary>
    /// <see>
    ///     <cref>IDokanOperations.MoveFile</cref>
    /// </see>
    /// </summary>
    public NtStatus MoveFile(string oldName, string newName, bool replace, IDokanFileInfo info)
    {
        NtStatus result = DokanResult.Success;
        const string name = nameof(MoveFile);
        Stopwatch watch = null;
        if (traceEnabled)
        {
            StringBuilder messageBuilder = new StringBuilder();
            messageBuilder.Append($"Old Name: {oldName}, File Name: {newName}, Replace: {replace}");
            TraceFileInfo(messageBuilder, info);
            watch = TraceStart(name, messageBuilder);
        }

        try
        {
            (info.Context as FileStream)?.Dispose();
            info.Context = null;
            
            string fullPathOld = GetFullPath(oldName);
            string fullPathNew = GetFullPath(newName);

            // Whether the target exists is checked for the same kind of object as the source.
            bool newExists = info.IsDirectory ? 
                Directory.Exists(fullPathNew): 
                File.Exists(fullPathNew);
            
            if (!newExists)
            {
                if (info.IsDirectory)
                {
                    Directory.Move(fullPathOld, fullPathNew);
                }
                else
                {
                    File.Move(fullPathOld, fullPathNew);
                }
            }
            else if (replace)
            {
                // Replacing an existing directory is always refused.
                if (info.IsDirectory)
                {
                    result = DokanResult.AccessDenied;
                }
                else
                {
                    // When the target is a server document, it is checked out for writing before
                    // being overwritten. The true argument treats it as having a local copy, so a
                    // document checked out to someone else stops the move with FileCheckedOut.
                    FileSystemElement<ListViewItem> item  = FindItem(newName);
                    if (item != null && item.Information.Type == ObjectType.Document && !item.IsLocal)
                    {
                        result = CheckoutOrDownload(fullPathNew, true, item, true);
                        if (result == DokanResult.Success)
                        {
                            // The existing target is deleted first because File.Move with two
                            // arguments throws when the destination exists.
                            File.Delete(fullPathNew);
                            File.Move(fullPathOld, fullPathNew);
                        }
                    }
                    else
                    {
                        if (File.Exists(fullPathNew))
                        {
                            File.Delete(fullPathNew);
                        }
                        File.Move(fullPathOld, fullPathNew);
                    }
                }
            }
            else
            {
                // The target exists and replacing was not requested.
                result = DokanResult.FileExists;
            }
        }
        catch (UnauthorizedAccessException)
        {
            result = DokanResult.AccessDenied;
        }
        catch (Exception e)
        {
            TraceException(name, e);
            result = DokanResult.Error;
        }

        if (traceEnabled)
        {
            TraceEnd(name, watch, result);
        }

        return result;
    }

    /// <summary>
    /// <see>
    ///     <cref>IDokanOperations.ReadFile</cref>
    /// </see>
    /// </summary>
    public NtStatus ReadFile(string fileName, byte[] buffer, out int bytesRead, long offset, IDokanFileInfo info)
    {
        NtStatus result = DokanResult.Success;
        const string name = nameof(ReadFile);
        bytesRead = 0;
        Stopwatch watch = null;
        if (traceEnabled)
        {
            StringBuilder messageBuilder = new StringBuilder();
            TraceFileName(messageBuilder, fileName);
            messageBuilder.Append($", Offset: {offset}, Buffer (length): {buffer.Length}");
            TraceFileInfo(messageBuilder, info);
            watch = TraceStart(name, messageBuilder);
        }

        try
        {
            // A handle opened without data access has no stream, so a short-lived read-only stream
            // is opened by path for this read alone.
            if (info.Context == null)
            {
                string fullPath = GetFullPath(fileName);
                if (File.Exists(fullPath))
                {
#pragma warning disable CA2000
                    using FileStream stream = new FileStream(fullPath, FileMode.Open, System.IO.FileAccess.Read);
#pragma warning restore CA2000
                    // bytesRead is the count Read actually returned. It can be smaller than the
                    // buffer and is 0 at or past the end of the file.
                    stream.Position = offset;
                    bytesRead = stream.Read(buffer, 0, buffer.Length);
                }
                else
                {
                    result = DokanResult.FileNotFound;
                    TraceWarning(name, "Attempt read from missed file");
                }
            }
            else
            {
                if (info.Context is FileStream stream)
                {
                    // Dokan can call concurrently on one handle, so setting Position and reading
                    // are done under the stream's own lock to keep another call from moving the
                    // position in between.
                    lock (stream)
                    {
                        stream.Position = offset;
                        bytesRead = stream.Read(buffer, 0, buffer.Length);
                    }
                }
                else
                {
                    // A placeholder context, such as the one CreateFile gives a folder opened as a
                    // file, yields Success with 0 bytes read.
                    TraceWarning(name, "Attempt read from file with unsupported context");
                }
            }
        }
        catch (Exception e)
        {
            TraceException(name, e);
            result = DokanResult.Error;
        }

        if (traceEnabled)
        {
            TraceEnd(name, watch, result);
        }

        return result;
    }

    /// <summary>
    /// <see>
    ///     <cref>IDokanOperations.WriteFile</cref>
    /// </see>
    /// </summary>
    public NtStatus WriteFile(string fileName, byte[] buffer, out int bytesWritten, long offset, IDokanFileInfo info)
    {
        NtStatus result = DokanResult.Success;
        const string name = nameof(WriteFile);
        bytesWritten = 0;
        Stopwatch watch = null;
        if (traceEnabled)
        {
            StringBuilder messageBuilder = new StringBuilder();
            TraceFileName(messageBuilder, fileName);
            messageBuilder.Append($", Offset: {offset}, Buffer (length): {buffer.Length}");
            TraceFileInfo(messageBuilder, info);
            watch = TraceStart(name, messageBuilder);
        }

        try
        {
            // As in ReadFile, a handle without a stream writes through a short-lived stream opened
            // by path.
            if (info.Context == null)
            {
                string fullPath = GetFullPath(fileName);
                if (File.Exists(fullPath))
                {
                    using FileStream stream = new FileStream(fullPath, FileMode.Open, System.IO.FileAccess.Write);
                    stream.Position = offset;
                    stream.Write(buffer, 0, buffer.Length);
                    // FileStream.Write either writes the whole range or throws, so the full buffer
                    // length is reported. An offset past the end of the file extends it.
                    bytesWritten = buffer.Length;
                }
                else
                {
                    result = DokanResult.FileNotFound;
                    TraceWarning(name, "Attempt write to missed file");
                }
            }
            else
            {
                if (info.Context is FileStream stream)
                {
                    lock (stream)
                    {
                        // Position and write are kept together under the stream's lock for the
                        // same reason as in ReadFile.
                        stream.Position = offset;
                        stream.Write(buffer, 0, buffer.Length);
                        bytesWritten = buffer.Length;
                    }
                }
                else
                {
                    TraceWarning(name, "Attempt write to file with unsupported context");
                }
            }
        }
        catch (Exception e)
        {
            TraceException(name, e);
            result = DokanResult.Error;
        }

        if (traceEnabled)
        {
            TraceEnd(name, watch, result);
        }

        return result;
    }

    /// <summary>
    /// <see>
    ///     <cref>IDokanOperations.CloseFile</cref>
    /// </see>
    /// </summary>
    public void CloseFile(string fileName, IDokanFileInfo info)
    {
        const string name = nameof(CloseFile);
        Stopwatch watch = null;
        if (traceEnabled)
        {
            StringBuilder messageBuilder = new StringBuilder();
            TraceFileName(messageBuilder, fileName);
            TraceFileInfo(messageBuilder, info);
            watch = TraceStart(name, messageBuilder);
        }

        try
        {
            // Cleanup normally disposes the stream first. This releases one still held by the
            // context and clears the reference.
            if (info.Context is FileStream stream)
            {
                stream.Dispose();
                info.Context = null;
            }
        }
        catch (Exception e)
        {
            TraceException(name, e);
        }

        if (traceEnabled)
        {
            TraceEnd(name, watch);
        }
    }

    /// <summary>
    /// <see>
    ///     <cref>IDokanOperations.DeleteFile</cref>
    /// </see>
    /// </summary>
    public NtStatus DeleteFile(string fileName, IDokanFileInfo info)
    {
        NtStatus result = DokanResult.Success;
        const string name = nameof(DeleteFile);
        Stopwatch watch = null;
        if (traceEnabled)
        {
            StringBuilder messageBuilder = new StringBuilder();
            TraceFileName(messageBuilder, fileName);
            TraceFileInfo(messageBuilder, info);
            watch = TraceStart(name, messageBuilder);
        }

        try
        {
            // No file is removed here. Dokan marks the handle DeletePending, and Cleanup does the
            // actual deletion. This method only decides whether the request is allowed.
            string fullPath = GetFullPath(fileName);
            // A directory is reported as AccessDenied, and a missing file as FileNotFound. The
            // attribute check catches a directory that still looks like a file to File.Exists.
            if (Directory.Exists(fullPath))
            {
                TraceWarning(name, "Attempt to delete directory as a file");
                result = DokanResult.AccessDenied;
            }
            else if (!File.Exists(fullPath))
            {
                TraceWarning(name, "Attempt to delete file which does not exist");
                result = DokanResult.FileNotFound;
            }
            else if (File.GetAttributes(fullPath).HasFlag(FileAttributes.Directory))
            {
                TraceWarning(name, "Attempt to delete directory as a file");
                result = DokanResult.AccessDenied;
            }
        }
        catch (Exception e)
        {
            TraceException(name, e);
            result = DokanResult.Error;
        }

        if (traceEnabled)
        {
            TraceEnd(name, watch, result);
        }

        return result;
    }

    /// <summary>
    /// <see>
    ///     <cref>IDokanOperations.DeleteDirectory</cref>
    /// </see>
    /// </summary>
    public NtStatus DeleteDirectory(string fileName, IDokanFileInfo info)
    {
        NtStatus result = DokanResult.Success;
        const string name = nameof(DeleteDirectory);
        Stopwatch watch = null;
        if (traceEnabled)
        {
            StringBuilder messageBuilder = new StringBuilder();
            TraceFileName(messageBuilder, fileName);
            TraceFileInfo(messageBuilder, info);
            watch = TraceStart(name, messageBuilder);
        }

        try
        {
            string fullPath = GetFullPath(fileName);
            // Only an empty existing directory may be deleted, and Cleanup performs the deletion.
            // A missing directory is reported as FileNotFound, not PathNotFound.
            if (Directory.Exists(fullPath))
            {
                if (Directory.EnumerateFileSystemEntries(fullPath).Any())
                {
                    TraceWarning(name, "Attempt to delete non empty directory");
                    result = DokanResult.DirectoryNotEmpty;
                }
            }
            else
            {
                TraceWarning(name, "Attempt to delete directory which does not exist");
                result = DokanResult.FileNotFound;
            }
        }
        catch (Exception e)
        {
            TraceException(name, e);
            result = DokanResult.Error;
        }

        if (traceEnabled)
        {
            TraceEnd(name, watch, result);
        }

        return result;
    }

    /// <summary>
    /// <see>
    ///     <cref>IDokanOperations.FindFiles</cref>
    /// </see>
    /// </summary>
    public NtStatus FindFiles(string fileName, out IList<FileInformation> files, IDokanFileInfo info)
    {
        NtStatus result = DokanResult.Success;
        const string name = nameof(FindFiles);
        files = null;
        Stopwatch watch = null;
        if (traceEnabled)
        {
            StringBuilder messageBuilder = new StringBuilder();
            TraceFileName(messageBuilder, fileName);
            TraceFileInfo(messageBuilder, info);
            watch = TraceStart(name, messageBuilder);
        }

        try
        {
            // The "*" pattern makes the helper reload the folder's children before listing, so a
            // plain listing reflects the server and disk. A null list means no listable item was
            // found.
            files = FindFiles(fileName, "*");
        }
        catch (Exception e)
        {
            TraceException(name, e);
            result = DokanResult.Error;
        }
        
        if (traceEnabled)
        {
            TraceEnd(name, watch, result);
        }
        return result;
    }

    /// <summary>
    /// <see>
    ///     <cref>IDokanOperations.FindFilesWithPattern</cref>
    /// </see>
    /// </summary>
    public NtStatus FindFilesWithPattern(string fileName, string searchPattern, out IList<FileInformation> files, IDokanFileInfo info)
    {
        NtStatus result = DokanResult.Success;
        const string name = nameof(FindFilesWithPattern);
        files = null;
        Stopwatch watch = null;
        if (traceEnabled)
        {
            StringBuilder messageBuilder = new StringBuilder();
            TraceFileName(messageBuilder, fileName);
            messageBuilder.Append(", Search Pattern: " + searchPattern);
            TraceFileInfo(messageBuilder, info);
            watch = TraceStart(name, messageBuilder);
        }

        try
        {
            // With any pattern other than "*", the already loaded children are filtered without
            // being reloaded.
            files = FindFiles(fileName, searchPattern);
        }
        catch (Exception e)
        {
            TraceException(name, e);
            result = DokanResult.Error;
        }

        if (traceEnabled)
        {
            TraceEnd(name, watch, result);
        }

        return result;
    }

    /// <summary>
    /// <see>
    ///     <cref>IDokanOperations.Cleanup</cref>
    /// </see>
    /// </summary>
    public void Cleanup(string fileName, IDokanFileInfo info)
    {
        const string name = nameof(Cleanup);
        Stopwatch watch = null;
        if (traceEnabled)
        {
            StringBuilder messageBuilder = new StringBuilder();
            TraceFileName(messageBuilder, fileName);
            TraceFileInfo(messageBuilder, info);
            watch = TraceStart(name, messageBuilder);
        }

        try
        {
            // The stream is disposed first so the open handle does not block deleting the file.
            if (info.Context is FileStream stream)
            {
                stream.Dispose();
                info.Context = null;
            }

            // DeletePending is the flag set after DeleteFile or DeleteDirectory accepted the
            // request. A missing target is only logged.
            if (info.DeletePending)
            {
                string fullPath = GetFullPath(fileName);
                if (info.IsDirectory)
                {
                    if (Directory.Exists(fullPath))
                    {
                        // The delete is not recursive, which matches DeleteDirectory having
                        // already refused non-empty directories.
                        Directory.Delete(fullPath);
                    }
                    else
                    {
                        TraceWarning(name, "Attempt to delete folder which does not exist");
                    }
                }
                else if (File.Exists(fullPath))
                {
                    File.Delete(fullPath);
                }
                else
                {
                    TraceWarning(name, "Attempt to delete file which does not exist");
                }
            }
        }
        catch (Exception e)
        {
            // Cleanup returns nothing, so failures can only be logged.
            TraceException(name, e);
        }

        if (traceEnabled)
        {
            TraceEnd(name, watch);
        }
    }

    /// <summary>
    /// <see>
    ///     <cref>IDokanOperations.FlushFileBuffers</cref>
    /// </see>
    /// </summary>
    public NtStatus FlushFileBuffers(string fileName, IDokanFileInfo info)
    {
        const string name = nameof(FlushFileBuffers);
        NtStatus result = DokanResult.Success;
        Stopwatch watch = null;
        if (traceEnabled)
        {
            StringBuilder messageBuilder = new StringBuilder();
            TraceFileName(messageBuilder, fileName);
            TraceFileInfo(messageBuilder, info);
            watch = TraceStart(name, messageBuilder);
        }

        try
        {
            // Buffered writes are pushed to disk. A handle without a stream is only logged and
            // still returns Success.
            if (info.Context is FileStream stream)
            {
                stream.Flush();
            }
            else
            {
                TraceWarning(name, "Attempt to flush file buffers on file with no stream");
            }
        }
        catch (IOException)
        {
            // An IOException while flushing is reported as a full disk.
            result = DokanResult.DiskFull;
        }
        catch (Exception e)
        {
            TraceException(name, e);
            // Other exceptions return Error at once, so no end trace is written for them.
            return DokanResult.Error;
        }
        if (traceEnabled)
        {
            TraceEnd(name, watch, result);
        }

        return result;
    }

    /// <summary>
    /// <see>
    ///     <cref>IDokanOperations.SetEndOfFile</cref>
    /// </see>
    /// </summary>
    /// <remarks>
    /// There is no explanation of this method in Dokany wiki for now
    /// https://github.com/dokan-dev/dokany/wiki/FileSystems
    /// </remarks>
    public NtStatus SetEndOfFile(string fileName, long length, IDokanFileInfo info)
    {
        const string name = nameof(SetEndOfFile);
        NtStatus result = DokanResult.Success;
        Stopwatch watch = null;
        if (traceEnabled)
        {
            StringBuilder messageBuilder = new StringBuilder();
            TraceFileName(messageBuilder, fileName);
            TraceFileInfo(messageBuilder, info);
            messageBuilder.Append($", Length: {length}");
            watch = TraceStart(name, messageBuilder);
        }

        try
        {
            if (info.Context is FileStream stream)
            {
                // Setting the length truncates or extends the local file through the open stream.
                stream.SetLength(length);
            }
            else
            {
                TraceWarning(name, "Attempt to set end of file on file with no stream");
            }
        }
        catch (IOException)
        {
            // As in FlushFileBuffers, an IOException is reported as DiskFull, and other exceptions
            // return before the end trace.
            result = DokanResult.DiskFull;
        }
        catch (Exception e)
        {
            TraceException(name, e);
            return DokanResult.Error;
        }
        if (traceEnabled)
        {
            TraceEnd(name, watch, result);
        }

        return result;
    }

    /// <summary>
    /// <see>
    ///     <cref>IDokanOperations.SetAllocationSize</cref>
    /// </see>
    /// </summary>
    /// <remarks>
    /// There is no explanation of this method in Dokany wiki for now
    /// https://github.com/dokan-dev/dokany/wiki/FileSystems
    /// </remarks>
    public NtStatus SetAllocationSize(string fileName, long length, IDokanFileInfo info)
    {
        const string name = nameof(SetAllocationSize);
        NtStatus result = DokanResult.Success;
        Stopwatch watch = null;
        if (traceEnabled)
        {
            StringBuilder messageBuilder = new StringBuilder();
            TraceFileName(messageBuilder, fileName);
            TraceFileInfo(messageBuilder, info);
            messageBuilder.Append($", Length: {length}");
            watch = TraceStart(name, messageBuilder);
        }
        try
        {
            if (info.Context is FileStream stream)
            {
                // The allocation size is applied as the file length through SetLength, exactly as
                // in SetEndOfFile. Example: a 100-byte file given an allocation of 4096 becomes
                // 4096 bytes long.
                stream.SetLength(length);
            }
            else
            {
                TraceWarning(name, "Attempt to set allocation size on file with no stream");
            }
        }
        catch (IOException)
        {
            result = DokanResult.DiskFull;
        }
        catch (Exception e)
        {
            TraceException(name, e);
            return DokanResult.Error;
        }
        if (traceEnabled)
        {
            TraceEnd(name, watch, result);
        }

        return result;
    }

    /// <summary>
    /// <see>
    ///     <cref>IDokanOperations.GetDiskFreeSpace</cref>
    /// </see>
    /// </summary>
    public NtStatus GetDiskFreeSpace(out long freeBytesAvailable, out long totalNumberOfBytes, out long totalNumberOfFreeBytes, IDokanFileInfo info)
    {
        const string name = nameof(GetDiskFreeSpace);
        NtStatus result = DokanResult.Success;
        freeBytesAvailable = 0;
        totalNumberOfBytes = 0;
        totalNumberOfFreeBytes = 0;
        Stopwatch watch = null;
        if (traceEnabled)
        {
            StringBuilder messageBuilder = new StringBuilder();
            TraceFileInfo(messageBuilder, info);
            watch = TraceStart(name, messageBuilder);
        }

        try
        {
            // Space is reported for the local drive holding the application data folder, since
            // that is where the mirrored files live.
            string driveLetter =
                Path.GetPathRoot(fileSystemHelper.ApplicationDataFolder);

            // A path with no root leaves all three values at 0 and still returns Success.
            if (!string.IsNullOrEmpty(driveLetter))
            {
                // DriveInfo is given only the first character of the root. Example: "D:\\" becomes
                // "D".
                DriveInfo storage = new DriveInfo(driveLetter.Substring(0, 1));

                freeBytesAvailable = storage.TotalFreeSpace;
                totalNumberOfBytes = storage.TotalSize;
                totalNumberOfFreeBytes = storage.AvailableFreeSpace;
            }
        }
        catch (Exception e)
        {
            TraceException(name, e);
            return DokanResult.Error;
        }
        
        if (traceEnabled)
        {
            TraceEnd(name, watch, result);
        }

        return result;
    }

    /// <summary>
    /// <see>
    ///     <cref>IDokanOperations.GetVolumeInformation</cref>
    /// </see>
    /// </summary>
    public NtStatus GetVolumeInformation(
        out string volumeLabel, out FileSystemFeatures features, out string fileSystemName,
        out uint maximumComponentLength, IDokanFileInfo info)
    {
        NtStatus result = DokanResult.Success;

        // The label, file system name, 256-character name limit and feature flags are fixed, so
        // this call touches neither the disk nor the server.
        volumeLabel = "BrasaRio";
        fileSystemName = "NTFS";
        maximumComponentLength = 256;
        features = 
                FileSystemFeatures.CaseSensitiveSearch
                | FileSystemFeatures.CasePreservedNames
                | FileSystemFeatures.UnicodeOnDisk
                | FileSystemFeatures.PersistentAcls
                | FileSystemFeatures.SupportsRemoteStorage;

        if (traceEnabled)
        {
            StringBuilder messageBuilder = new StringBuilder();
            TraceFileInfo(messageBuilder, info);
            TraceSimple(nameof(GetVolumeInformation), messageBuilder, result);
        }
        return result;
    }

    /// <summary>
    /// <see>
    ///     <cref>IDokanOperations.GetFileSecurity</cref>
    /// </see>
    /// </summary>
    public NtStatus GetFileSecurity(string fileName, out FileSystemSecurity security, AccessControlSections sections, IDokanFileInfo info)
    {
        const string name = nameof(GetFileSecurity);
        NtStatus result = DokanResult.Success;
        security = null;
        Stopwatch watch = null;
        if (traceEnabled)
        {
            StringBuilder messageBuilder = new StringBuilder();
            TraceFileName(messageBuilder, fileName);
            TraceFileInfo(messageBuilder, info);
            messageBuilder.Append($", Sections: {sections}");
            watch = TraceStart(name, messageBuilder);
        }

        try
        {
            string fullPath = GetFullPath(fileName);
            // For a directory handle, the ACL is read only if the directory exists locally.
            // Otherwise security stays null and the result is still Success.
            if (info.IsDirectory)
            {
                if (Directory.Exists(fullPath))
                {
                    security = Directory.GetAccessControl(fullPath, sections);
                }
                else
                {
                    TraceWarning(name, "Attempt to get security attributes on missing directory");
                }
            }
            else
            {
                // A name opened as a file that turns out to be a local directory returns the
                // directory's ACL, matching how CreateFile treats such names.
                if (Directory.Exists(fullPath))
                {
                    security = Directory.GetAccessControl(fullPath, sections);
                }
                else if (File.Exists(fullPath))
                {
                    // For a file, the full ACL is read; the requested sections are not passed.
                    security = File.GetAccessControl(fullPath);
                }
                else
                {
                    // A missing file, including a server document not yet downloaded, returns null
                    // security with Success.
                    TraceWarning(name, "Attempt to get security attributes on missing file");
                }
            }
        }
        catch (UnauthorizedAccessException)
        {
            result = DokanResult.AccessDenied;
        }
        catch (Exception e)
        {
            TraceException(name, e);
            return DokanResult.Error;
        }

        if (traceEnabled)
        {
            TraceEnd(name, watch, result);
        }

        return result;
    }

    /// <summary>
    /// <see>
    ///     <cref>IDokanOperations.SetFileSecurity</cref>
    /// </see>
    /// </summary>
    public NtStatus SetFileSecurity(string fileName, FileSystemSecurity security, AccessControlSections sections, IDokanFileInfo info)
    {
        const string name = nameof(SetFileSecurity);
        NtStatus result = DokanResult.Success;
        Stopwatch watch = null;
        if (traceEnabled)
        {
            StringBuilder messageBuilder = new StringBuilder();
            TraceFileName(messageBuilder, fileName);
            TraceFileInfo(messageBuilder, info);
            messageBuilder.Append($", Security: {security}, Sections: {sections}");
            watch = TraceStart(name, messageBuilder);
        }

        try
        {
            string fullPath = GetFullPath(fileName);
            if (info.IsDirectory)
            {
                if (Directory.Exists(fullPath))
                {
                    // The incoming object is cast to the type for the kind of handle. A mismatched
                    // type throws and lands in the generic catch as Error.
                    Directory.SetAccessControl(fullPath, (DirectorySecurity)security);
                }
                else
                {
                    TraceWarning(name, "Attempt to set security attributes on missing directory");
                }
            }
            else
            {
                if (File.Exists(fullPath))
                {
                    File.SetAccessControl(fullPath, (FileSecurity)security);
                }
                else
                {
                    TraceWarning(name, "Attempt to set security attributes on missing file");
                }
            }
        }
        catch (UnauthorizedAccessException)
        {
            result = DokanResult.AccessDenied;
        }
        catch (Exception e)
        {
            TraceException(name, e);
            return DokanResult.Error;
        }

        if (traceEnabled)
        {
            TraceEnd(name, watch, result);
        }

        return result;
    }

    /// <summary>
    /// <see>
    ///     <cref>IDokanOperations.FindStreams</cref>
    /// </see>
    /// </summary>
    public NtStatus FindStreams(string fileName, out IList<FileInformation> streams, IDokanFileInfo info)
    {
        const string name = nameof(FindStreams);
        // Alternate streams are not listed. An empty array is returned with NotImplemented.
        NtStatus result = DokanResult.NotImplemented;
        streams = new FileInformation[0];
        if (traceEnabled)
        {
            StringBuilder messageBuilder = new StringBuilder();
            TraceFileName(messageBuilder, fileName);
            TraceFileInfo(messageBuilder, info);
            TraceSimple(name, messageBuilder, result);
        }
        // This warning is logged whether or not tracing is on.
        TraceWarning(name, "Not implemented method called.");
        return result;
    }

    /// <summary>
    /// <see>
    ///     <cref>IDokanOperations.LockFile</cref>
    /// </see>
    /// </summary>
    public NtStatus LockFile(string fileName, long offset, long length, IDokanFileInfo info)
    {
        const string name = nameof(LockFile);
        NtStatus result = DokanResult.NotImplemented;
        Stopwatch watch = null;
        if (traceEnabled)
        {
            StringBuilder messageBuilder = new StringBuilder();
            TraceFileName(messageBuilder, fileName);
            messageBuilder.Append($", Offset: {offset}, Length: {length}");
            TraceFileInfo(messageBuilder, info);
            watch = TraceStart(name, messageBuilder);
        }
        // Locking needs an open stream. Without one, the result stays NotImplemented.
        if (info.Context is FileStream stream)
        {
            try
            {
                stream.Lock(offset, length);
                result = DokanResult.Success;
            }
            catch (IOException)
            {
                // An IOException from Lock is reported as AccessDenied.
                result = DokanResult.AccessDenied;
            }
            catch (Exception e)
            {
                TraceException(name, e);
                result = DokanResult.Error;
            }
        }
        else
        {
            TraceWarning(name, "Attempt to lock file while stream is missing");
        }

        if (traceEnabled)
        {
            TraceEnd(name, watch, result);
        }

        return result;
    }

    /// <summary>
    /// <see>
    ///     <cref>IDokanOperations.UnlockFile</cref>
    /// </see>
    /// </summary>
    public NtStatus UnlockFile(string fileName, long offset, long length, IDokanFileInfo info)
    {
        const string name = nameof(UnlockFile);
        NtStatus result = DokanResult.NotImplemented;
        Stopwatch watch = null;
        if (traceEnabled)
        {
            StringBuilder messageBuilder = new StringBuilder();
            TraceFileName(messageBuilder, fileName);
            messageBuilder.Append($", Offset: {offset}, Length: {length}");
            TraceFileInfo(messageBuilder, info);
            watch = TraceStart(name, messageBuilder);
        }
        // As with LockFile, this needs an open stream and otherwise returns NotImplemented. An
        // IOException from Unlock becomes AccessDenied.
        if (info.Context is FileStream stream)
        {
            try
            {
                stream.Unlock(offset, length);
                result = DokanResult.Success;
            }
            catch (IOException)
            {
                result = DokanResult.AccessDenied;
            }
            catch (Exception e)
            {
                TraceException(name, e);
                result = DokanResult.Error;
            }
        }
        else
        {
            TraceWarning(name, "Attempt to unlock file while stream is missing");
        }

        if (traceEnabled)
        {
            TraceEnd(name, watch, result);
        }

        return result;
    }

    /// <summary>
    /// <see>
    ///     <cref>IDokanOperations.Mounted</cref>
    /// </see>
    /// </summary>
    public NtStatus Mounted(string mountPoint, IDokanFileInfo info)
    {
        // Mounting and unmounting need no work here beyond an optional trace.
        NtStatus result = DokanResult.Success;
        if (traceEnabled)
        {
            StringBuilder messageBuilder = new StringBuilder();
            TraceFileInfo(messageBuilder, info);
            TraceSimple(nameof(Mounted), messageBuilder, result);
        }
        return result;
    }

    /// <summary>
    /// <see>
    ///     <cref>IDokanOperations.Unmounted</cref>
    /// </see>
    /// </summary>
    public NtStatus Unmounted(IDokanFileInfo info)
    {
        NtStatus result = DokanResult.Success;
        if (traceEnabled)
        {
            StringBuilder messageBuilder = new StringBuilder();
            TraceFileInfo(messageBuilder, info);
            TraceSimple(nameof(Unmounted), messageBuilder, result);
        }
        return result;
    }

    /// <summary>
    /// Get full path based on name passed to dokan methods
    /// </summary>
    private string GetFullPath(string fileName)
    {
        // The leading backslash is dropped and replaced with "/" to form a server-style path,
        // which fileSystemHelper maps to a local location. Example: "\\Home\\doc.txt" is handed
        // over as "/Home\\doc.txt".
        if (fileName.StartsWith("\\"))
        {
            fileName = fileName.Substring(1);
        }

        return fileSystemHelper.LocalName(
            new ObjectDescriptor { Path = new DavPath("/" + fileName) });
    }
    
    /// <summary>
    /// Find item and extench list of <see cref="FileInformation"/> based on item children
    /// </summary>
    private List<FileInformation> FindFiles(string fileName, string searchPattern)
    {
        // The helper returns null when the item is unknown or is a document. Documents are never
        // listed as folders.
        List<FileInformation> result = null;
        FileSystemElement<ListViewItem> item  = FindItem(fileName);
        if (item != null)
        {
            if (item == root || item.Information.Type != ObjectType.Document) // Display versioned documents as an item instead of folder
            {
                // A full listing replaces loaded children with a fresh load from server and disk.
                // Children that are null are left for the check below.
                if (searchPattern == "*" && item.Children != null)
                {
                    item.Children = LoadChildren(item.Information, item.IsLocal);
                }
                
                // A folder whose children were dropped, for example by RefreshFileDirectory,
                // yields an empty list rather than null.
                if (item.Children == null)
                {
                    return new List<FileInformation>();
                }
                
                // Names are matched against the Dokan pattern without regard to case, and each
                // match is converted through CreateFileInformation.
                result = item.Children.Where(f => DokanHelper.DokanIsNameInExpression(searchPattern, f.Name, true))
                    .Select(CreateFileInformation)
                    .ToList();
            }
        }

        return result;
    }
    
    /// <summary>
    /// Walk through hierarchy from <see cref="root"/> item and find single item based on absolute path
    /// </summary>
    private FileSystemElement<ListViewItem> FindItem(string fileName)
    {
        try
        {
            // The name is split on backslashes, and empty segments are dropped. Example:
            // "\\Home\\a\\b.txt" gives Home, a, b.txt, while "\\" gives no segments and returns
            // root.
            List<string> pathItems = fileName.Split('\\').Where(i => !string.IsNullOrEmpty(i)).ToList();
            
            FileSystemElement<ListViewItem> result = root;

            foreach (string pathItem in pathItems)
            {
                // Null children end the walk, so nothing below an unloaded folder can be found.
                if (result.Children == null)
                {
                    return null;
                }
                
                // Each segment matches the first child whose name is equal ignoring case.
                result = result.Children.FirstOrDefault(x => x.Name.Equals(pathItem, StringComparison.OrdinalIgnoreCase));
                if (result == null)
                {
                    return null;
                }
            }

            return result;
        }
        catch (Exception e)
        {
            // Any failure during the walk is logged and treated as not found.
            TraceException(nameof(FindItem), e);
            return null;
        }
    }

    /// <summary>
    /// Create <see cref="FileInformation"/> from <see cref="FileSystemElement{ListViewItem}"/>
    /// </summary>
    private FileInformation CreateFileInformation(FileSystemElement<ListViewItem> item)
    {
        if (item == null)
        {
            throw new ArgumentNullException(nameof(item));
        }

        // Documents become normal files, and every other type becomes a directory. Length stays 0
        // and the write time stays unset unless the tags supply them.
        FileInformation result = new FileInformation
        {
            FileName = item.Name,
            Attributes = item.Information.Type == ObjectType.Document ? FileAttributes.Normal : FileAttributes.Directory
        };

        if (item.Information?.Tags != null)
        {
            // A content length is read only when there are at least two tags. Example: a list
            // holding only the display name gives length 0. A value that does not parse as a long
            // is ignored.
            if (item.Information.Tags.Count > 1)
            {
                string length = item.Information.Tags
                    .FirstOrDefault(t => t.Id == "DAV:getcontentlength")?.Value?.ToString();

                if (long.TryParse(length, out long actual))
                {
                    result.Length = actual;
                }
            }
            // A modification time is read only when there are at least three tags. A value that is
            // not a DateTime leaves it null.
            if (item.Information.Tags.Count > 2)
            {
                result.LastWriteTime = item.Information.Tags
                    .FirstOrDefault(t => t.Id == "DAV:getlastmodified")?.Value as DateTime?;
            }
        }

        return result;
    }

    /// <summary>
    /// Remove read only flag from attributes
    /// </summary>
    private void CorrectAttributes(string fullPath)
    {
        // Only the ReadOnly bit is removed, and the file is written to only when that bit was set.
        FileAttributes attributes = File.GetAttributes(fullPath);
        if (attributes.HasFlag(FileAttributes.ReadOnly))
        {
            attributes &= ~FileAttributes.ReadOnly;

            File.SetAttributes(fullPath, attributes);
        }
    }

    /// <summary>
    /// Drop <see cref="FileSystemElement{ListView}.Children"/> for file directory in order to reload file information
    /// </summary>
    private void RefreshFileDirectory(string fullPath)
    {
        // The tree entry of the path's parent folder loses its children so they are rebuilt on
        // next use. Example: "\\Home\\a\\b.txt" clears the children of "\\Home\\a".
        string directory = Path.GetDirectoryName(fullPath);
        FileSystemElement<ListViewItem> item  = FindItem(directory);
        if (item != null)
        {
            item.Children = null;
        }
    }
    
    /// <summary>
    /// Loads folder items
    /// </summary>
    private List<FileSystemElement<ListViewItem>> LoadChildren(ListViewItem item, bool localOnly = false)
    {
        // This is the synchronous loader handed to every tree node. It blocks the calling Dokan
        // thread until LoadItems finishes.
        return LoadItems(item, localOnly).GetAwaiter().GetResult();
    }
    
    /// <summary>
    /// Inner call for <see cref="LoadChildren"/>
    /// </summary>
    private async Task<List<FileSystemElement<ListViewItem>>> LoadItems(ObjectDescriptor folder, bool localOnly)
    {
        // The result depends on the folder. The root yields the fixed Contents and Home entries.
        // Home, for a non-admin user, yields only that user's folder. Any other folder merges
        // server entries with what exists on disk.
        List<FileSystemElement<ListViewItem>> result = new List<FileSystemElement<ListViewItem>>();
        try
        {
            // The root listing never contacts the server. The Contents and Home folders are
            // created locally first, so the disk side of later lookups exists.
            if (folder.Path == BrasaRio.Services.Constants.ObjectDescriptors.Root.Path)
            {
                string contentsPath = fileSystemHelper.LocalName(BrasaRio.Services.Constants.ObjectDescriptors.Contents);
                if (!Directory.Exists(contentsPath))
                {
                    Directory.CreateDirectory(contentsPath);
                }

                string homePath = fileSystemHelper.LocalName(BrasaRio.Services.Constants.ObjectDescriptors.Home);
                if (!Directory.Exists(homePath))
                {
                    Directory.CreateDirectory(homePath);
                }
                
                // The root entries are synthetic, with three tags. Their size is 0 and their
                // modification time is the moment of loading.
                result.Add(new FileSystemElement<ListViewItem>(
                    "Contents", 
                    new ListViewItem
                    {
                        Name = "Contents",
                        Path = BrasaRio.Services.Constants.ObjectDescriptors.Contents.Path,
                        Tags = new ()
                        {
                            new ()
                            {
                                Id = "DAV:displayname",
                                Value = "Contents"
                            },
                            new ()
                            {
                                Id = "DAV:getcontentlength",
                                Value = 0
                            },
                            new ()
                            {
                                Id  = "DAV:getlastmodified",
                                Value = DateTime.Now
                            }
                        }
                    }, 
                    false, LoadChildren));

                result.Add(new FileSystemElement<ListViewItem>(
                    "Home",
                    new ListViewItem
                    {
                        Name = "Home",
                        Path = BrasaRio.Services.Constants.ObjectDescriptors.Home.Path,
                        Tags = new ()
                        {
                            new ()
                            {
                                Id = "DAV:displayname",
                                Value = "Home"
                            },
                            new ()
                            {
                                Id = "DAV:getcontentlength",
                                Value = 0
                            },
                            new ()
                            {
                                Id  = "DAV:getlastmodified",
                                Value = DateTime.Now
                            }
                        }
                    }, 
                    false, LoadChildren));
            }
            else if (folder.Path == BrasaRio.Services.Constants.ObjectDescriptors.Home.Path
                     && !context.IsAdmin)
            {
                // Non-admin users see only their own folder under Home. It is created on disk if
                // missing and listed without any server call.
                string userHomePath = fileSystemHelper.LocalName(new ObjectDescriptor
                {
                    Path = new DavPath($"/Home/{context.UserName}/")
                });
                
                if (!Directory.Exists(userHomePath))
                {
                    Directory.CreateDirectory(userHomePath);
                }

                result.Add(new FileSystemElement<ListViewItem>(
                    context.UserName, 
                    new ListViewItem
                    {
                        Name = context.UserName,
                        Path = new DavPath($"/Home/{context.UserName}/"),
                        Tags = new ()
                        {
                            new ()
                            {
                                Id = "DAV:displayname",
                                Value = context.UserName
                            },
                            new ()
                            {
                                Id = "DAV:getcontentlength",
                                Value = 0
                            },
                            new ()
                            {
                                Id  = "DAV:getlastmodified",
                                Value = DateTime.Now
                            }
                        }
                    }, 
                    false, LoadChildren)); 
            }
            else
            {
                // items stays empty when the server is not asked, so the disk merge below then
                // adds every local entry as local-only.
                List<ListViewItem> items = new List<ListViewItem>();
                
                // The server is skipped for an empty path, for nodes loaded as local-only, and for
                // documents.
                if (!string.IsNullOrEmpty(folder.Path.ToString()) && !localOnly
                    && folder.Type != ObjectType.Document) // Display versioned documents as an item instead of folder
                {
                    // Only the lookup happens under the lock. The server calls below run outside
                    // it.
                    bool inCache;
                    lock (lockObj)
                    {
                        inCache = browseCache.ContainsKey(folder.Path.ToString());
                        if (inCache)
                        {
                            items = browseCache[folder.Path.ToString()];
                        }
                    }

                    if (!inCache)
                    {
                        // On a cache miss, the folder's columns are fetched first and then used as
                        // the Browse criteria.
                        List<BrasaRio.Services.Abstracts.Tags.ITagDescriptor> columns = await folderService.Columns(folder);
                        items = (await folderService.Browse(new BrowseCriteria
                        {
                            Columns = columns,
                            Path = folder.Path
                        })).Items;
                    }

                    // The result is cached only if no other thread stored this folder meanwhile.
                    // In that case, this call keeps using its own list.
                    lock (lockObj)
                    {
                        if (!browseCache.ContainsKey(folder.Path.ToString()))
                        {
                            browseCache.Add(folder.Path.ToString(), items);
                        }
                    }

                    // Each server entry becomes a tree node built with false as its third
                    // argument, unlike the disk-only entries below.
                    foreach (ListViewItem listViewItem in items)
                    {
                        result.Add(new FileSystemElement<ListViewItem>(
                            listViewItem.Name, listViewItem, false, LoadChildren));
                    }
                }
                
                // The folder's local copy is scanned even when the server listing came from the
                // cache.
                string fullPath = fileSystemHelper.LocalName(folder);
                
                if (Directory.Exists(fullPath))
                {
                    foreach (string filePath in Directory.EnumerateFiles(fullPath))
                    {
                        FileInfo fileInfo = new FileInfo(filePath);
                        // A local file is matched to a server entry by comparing the name after
                        // EncodingHelper.CorrectPath with the disk name.
                        ListViewItem presented = items.FirstOrDefault(i => 
                            Utils.EncodingHelper.CorrectPath(i.Name) == fileInfo.Name);

                        if (presented == null)
                        {
                            // A file found only on disk becomes a node built with true. Its
                            // server-style path is the folder path with the name appended.
                            // Example: "/Contents/Docs/" plus "a.txt" gives
                            // "/Contents/Docs/a.txt".
                            result.Add(new FileSystemElement<ListViewItem>(
                                fileInfo.Name, new ListViewItem
                                    {
                                        Name = fileInfo.Name,
                                        Path = new DavPath($"{folder.Path}{fileInfo.Name}"),
                                        Tags = new ()
                                        {
                                            new ()
                                            {
                                                Id = "DAV:displayname",
                                                Value = fileInfo.Name
                                            },
                                            new ()
                                            {
                                                Id = "DAV:getcontentlength",
                                                Value = fileInfo.Length
                                            },
                                            new ()
                                            {
                                                Id  = "DAV:getlastmodified",
                                                Value = fileInfo.LastWriteTime
                                            },
                                        }
                                    }, 
                                true, LoadChildren));
                        }
                        else
                        {
                            // For a file present on both sides, the disk size and write time
                            // overwrite the server's tags. Because items may be the cached list,
                            // the cached entries change too.
                            BrasaRio.Services.Models.Tags.TagValue lenght = presented.Tags.FirstOrDefault(t => t.Id == "DAV:getcontentlength");
                            if (lenght != null)
                            {
                                lenght.Value = fileInfo.Length;
                            }
                            
                            BrasaRio.Services.Models.Tags.TagValue lastModified = presented.Tags.FirstOrDefault(t => t.Id == "DAV:getlastmodified");
                            if (lastModified != null)
                            {
                                lastModified.Value = fileInfo.LastWriteTime;
                            }
                        }
                    }
                    
                    // Local directories are merged the same way as files. New ones get a trailing
                    // "/", and matched ones take only the disk write time.
                    foreach (string directoryPath in Directory.EnumerateDirectories(fullPath))
                    {
                        DirectoryInfo directoryInfo = new DirectoryInfo(directoryPath);
                        ListViewItem presented = items.FirstOrDefault(i => 
                            Utils.EncodingHelper.CorrectPath(i.Name) == directoryInfo.Name);
                        if (presented == null)
                        {
                            // A disk-only directory gets length 0, and its path ends in "/" so
                            // that its own children can be appended later.
                            result.Add(new FileSystemElement<ListViewItem>(
                                directoryInfo.Name, new ListViewItem
                                    {
                                        Name = directoryInfo.Name,
                                        Path = new DavPath($"{folder.Path}{directoryInfo.Name}/"),
                                        Tags = new ()
                                        {
                                            new ()
                                            {
                                                Id = "DAV:displayname",
                                                Value = directoryInfo.Name
                                            },
                                            new ()
                                            {
                                                Id = "DAV:getcontentlength",
                                                Value = 0
                                            },
                                            new ()
                                            {
                                                Id  = "DAV:getlastmodified",
                                                Value = directoryInfo.LastWriteTime
                                            },
                                        }
                                    }, 
                                    true, LoadChildren));
                        }
                        else
                        {
                            BrasaRio.Services.Models.Tags.TagValue lastModified = presented.Tags.FirstOrDefault(t => t.Id == "DAV:getlastmodified");
                            if (lastModified != null)
                            {
                                lastModified.Value = directoryInfo.LastWriteTime;
                            }
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            // Errors are logged, and whatever was collected before the failure is returned. A
            // failed server call therefore gives an empty listing for that folder.
            TraceException(nameof(LoadItems), e);
        }

        return result;
    }
    
    /// <summary>
    /// Trace call without start and end time marks
    /// </summary>
    private void TraceSimple(string name, StringBuilder messageBuilder, NtStatus? result = null)
    {
        // The call prefix is inserted at the start, so callers can append arguments first. The
        // status is added only when one is passed.
        messageBuilder.Insert(0, $"[Dokan] '{name}' call.");
        if (result.HasValue)
        {
            messageBuilder.Append($" Result: {result.Value}.");
        }
        logger.Information(messageBuilder.ToString());
    }
    
    /// <summary>
    /// Trace call start time
    /// </summary>
    private Stopwatch TraceStart(string name, StringBuilder messageBuilder)
    {
        // The stopwatch starts before the message is logged. The caller keeps it and hands it to
        // TraceEnd.
        Stopwatch watch = new Stopwatch();
        watch.Start();
        
        messageBuilder.Insert(0, $"[Dokan] '{name}' started.");
        logger.Information(messageBuilder.ToString());
        return watch;
    }
    
    /// <summary>
    /// Trace information from dokan
    /// </summary>
    private void TraceFileInfo(StringBuilder messageBuilder, IDokanFileInfo info)
    {
        // Relies on the Dokan info object's string form to describe the handle.
        messageBuilder.Append($" Info: {info}");
    }

    /// <summary>
    /// Trace call argument
    /// </summary>
    private void TraceFileName(StringBuilder messageBuilder, string fileName)
    {
        messageBuilder.Append($" File Name: {fileName}");
    }
    
    /// <summary>
    /// Trace end time and result of call
    /// </summary>
    private void TraceEnd(string name, Stopwatch stopwatch, NtStatus? result = null)
    {
        // The stopwatch is optional. A null one leaves out the elapsed time, and a missing result
        // leaves out the status.
        stopwatch?.Stop();
        StringBuilder messageBuilder = new StringBuilder();
        messageBuilder.Append($"[Dokan] '{name}' ended.");
        if (result.HasValue)
        {
            messageBuilder.Append($"Result: {result.Value}.");
        }

        if (stopwatch != null)
        {
            messageBuilder.Append($"Elapsed {stopwatch.ElapsedMilliseconds} ms.");
        }
        logger.Information(messageBuilder.ToString());
    }
    
    /// <summary>
    /// Trace excpetion information
    /// </summary>
    private void TraceException(string name, Exception exception)
    {
        // Exceptions are logged at error level with the stack, whatever the tracing setting.
        logger.Error(exception, $"[Dokan] '{name}' exception {exception.Message}");
    }
    
    /// <summary>
    /// Trace raw warning high priority infromation text
    /// </summary>
    private void TraceWarning(string name, string message)
    {
        // Warnings bypass traceEnabled, so unusual requests are always visible in the log.
        logger.Warning($"[Dokan] '{name}' {message}");
    }
}

/*
 * Maps server object paths to local folders under the user's roaming application data, a
 * per-connection subfolder, a free drive letter or a per-call temporary folder, and does the file
 * work behind them: saving, reading, hashing, listing, copying, zipping and deleting. Paths of 248
 * characters or more get the \\?\ prefix before most writes and deletes, and existing long paths
 * can be turned into 8.3 short names. Most writes and deletes publish a FileChanged message on the
 * message hub, often from a finally block, so the message is sent even when the operation fails.
 * Folder and drive locations are computed on first use and cached in fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Caliburn.Micro;
using BrasaRio.Client.Core;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using BrasaRio.Utils;
using BrasaRio.WebDavClient.Models;
using Microsoft.WindowsAPICodePack.Dialogs;
using Serilog;
using Application = System.Windows.Application;

namespace BrasaRio.Client.Helpers
{
    /// <summary>
    /// Implements IFileSystemHelper with instance state limited to two cached folder paths, the
    /// lazily resolved context and the message hub, so its methods can be called in any order.
    /// </summary>
    public class FileSystemHelper :  IFileSystemHelper
    {
        #region ExtendedPaths
        private const Int32 MAX_PATH = 260;
        private const int EightDot3Length = 12;
        /// <summary>
        /// Example: 260 - 12 = 248, the length at which paths are treated as long by ShortPath,
        /// CheckPathLength and PrefixLongPath.
        /// </summary>
        private const int MaxPathLength = MAX_PATH - EightDot3Length;

		/// <summary>
		/// Win32 call that copies the short (8.3) form of a path into the buffer and returns the
		/// number of characters written; it returns the buffer size needed when the buffer is too
		/// small, or 0 on failure with the error code left for Marshal.GetLastWin32Error.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		static extern uint GetShortPathName([MarshalAs(UnmanagedType.LPTStr)] string lpszLongPath,
				[MarshalAs(UnmanagedType.LPTStr)]StringBuilder lpszShortPath, uint cchBuffer);

        /// <summary>
        /// Extended-length prefix that lets Win32 file calls accept paths longer than MAX_PATH.
        /// </summary>
        const string LongPathPrefix = @"\\?\";
        #endregion

        /// <summary>
        /// Cache for ApplicationDataFolder, filled on first read.
        /// </summary>
        private string applicationDataFolder;
        /// <summary>
        /// Cache for DriveFolder, so the free drive letter is picked once per instance even if
        /// drives change later.
        /// </summary>
        private string driveFolder;
        /// <summary>
        /// Lazy so the context is only resolved when a connection-dependent path is first read;
        /// ConnectionDataFolder reads context.Value on every access.
        /// </summary>
        private readonly System.Lazy<IContext> context;
        /// <summary>
        /// Receives a FileChanged message with the affected path after saves, copies and deletes.
        /// </summary>
        private readonly IMessageHub messageHub;

        /// <summary>
        /// Only stores the dependencies; no folder is created and the context is not resolved here.
        /// </summary>
        public FileSystemHelper(System.Lazy<IContext> context, IMessageHub messageHub)
        {
            this.context = context;
            this.messageHub = messageHub;
        }

        public string ApplicationDataFolder
        {
            get
            {
                if (applicationDataFolder != null)
                    return applicationDataFolder;
		        // Combines the roaming ApplicationData folder with "BrasaRio"; the folder is not
		        // created here, CreateApplicationDataFolder does that.
		        applicationDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BrasaRio");
		        return applicationDataFolder;
            }
        }

        public string DriveFolder
        {
            // Computed on first read and then reused for the lifetime of the instance.
            get { return driveFolder ?? (driveFolder = GetDrivePath()); }
        }

        private string GetDrivePath()
        {
            // A drive name such as "C:\" is reduced to its letter 'C'.
            var availableDrives = DriveInfo.GetDrives()
                .Select(d => d.Name.First());

            // Except keeps the order of the candidate string, so with C and D in use the result is
            // 'E'; A and B are never chosen, and First throws InvalidOperationException when every
            // letter from C to Z is in use.
            var firstFree = @"CDEFGHIJKLMNOPQRSTUVWXYZ"
                .Except(availableDrives)
                .First();

            return $"{firstFree}:\\";
        }

        public string ConnectionDataFolder
        {
            // With a null connection name the empty string is combined, which yields the
            // application data folder itself.
            get { return Path.Combine(ApplicationDataFolder, context.Value.ConnectionName ?? string.Empty); }
        }
        
        public string ImagesDataFolder
        {
            // Example: ConnectionDataFolder + "\BrasaRioConfig\Images".
            get { return Path.Combine(ConnectionDataFolder, Path.Combine("BrasaRioConfig", "Images")); }
        }

        public string TempApplicationDataFolder
        {
            get
            {
                // Not created here; GetTemporaryLocation creates it on demand.
                return Path.Combine(Path.GetTempPath(), "BrasaRio");
            }
        }

		/// <summary>
		/// Returns the 8.3 short form of an existing long path so it fits under MAX_PATH; a path
		/// under 248 characters is returned unchanged, and a long path that does not exist comes
		/// back with the \\?\ prefix added.
		/// </summary>
		public string ShortPath(string path)
		{
			if (path.Length >= MaxPathLength)
			{
				string extendedLengthPath = LongPathPrefix + path;

				// If it doesn't exist, then it can't have a shortname, so don't bother trying to discover it
				if (File.Exists(extendedLengthPath) || Directory.Exists(extendedLengthPath))
				{
					// Check how big the shortname will actually need to be
					uint result = GetShortPathName(extendedLengthPath, null, 0);

					// A zero result means the call failed, for example on a volume without short
					// names, and the Win32 error is rethrown as an exception.
					if (result == 0)
						throw new Win32Exception(Marshal.GetLastWin32Error());

					// Must build the shortname from a StringBuilder, use the result from the previous call to set capacity
					StringBuilder shortNameBuffer = new StringBuilder((int)result);

					// Second call fills the buffer sized by the first call; the first result
					// counts the terminating null, so the buffer is large enough.
					result = GetShortPathName(extendedLengthPath, shortNameBuffer, result);

					if (result == 0)
						throw new Win32Exception(Marshal.GetLastWin32Error());

					// Get the StringBuilder content as a string, remove the extended length prefix, and so we have a valid short name
					shortNameBuffer.Remove(0, LongPathPrefix.Length);
					// The extended prefix is assumed to still lead the returned name, so its four
					// characters are cut off.
					return shortNameBuffer.ToString();
				}

				return extendedLengthPath;
			}

			return path;
		}
		/// <summary>
		/// True when the path, or its short form for an existing long path, is under 248
		/// characters; a long path that does not exist gets the prefix and so always returns false.
		/// </summary>
		public bool CheckPathLength(string path)
		{
			var shortPath = ShortPath(path);
			return shortPath.Length < MaxPathLength;
		}
        
        /// <summary>
        /// Transform "C:\xxx\xxx" to
        ///           "\\?\C:\xxx\xxx"
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private string PrefixLongPath(string path)
        {
            // The prefix is added only once, so the call can be repeated on its own output; short
            // paths pass through untouched.
            if (path.Length >= MaxPathLength && !path.StartsWith(LongPathPrefix))
            {
                path = LongPathPrefix + path;
            }
            return path;
        }
        #region ExtendedPaths
        
        /// <summary>
        /// Maps a server object to its place under the connection folder, for example
        /// "/Home/a/b.txt" to ConnectionDataFolder\Home\a\b.txt, and throws if the mapped path
        /// would escape that folder.
        /// </summary>
        public string LocalName(ObjectDescriptor objectToMap)
        {
            if (objectToMap == null)
                throw new ArgumentNullException("objectToMap");
            var path = (objectToMap.Path).ToString();

	        string name = (NormalizePath(path));

            return EnsureWithinFolder(ConnectionDataFolder, Path.Combine(ConnectionDataFolder, name));
        }

        /// <summary>
        /// Same mapping as LocalName, but rooted at the drive folder, for example
        /// "E:\Home\a\b.txt".
        /// </summary>
        public string LocalDriveName(ObjectDescriptor objectToMap)
        {
            if (objectToMap == null)
                throw new ArgumentNullException("objectToMap");

            var path = (objectToMap.Path).ToString();

            string name = (NormalizePath(path));

            return EnsureWithinFolder(DriveFolder, Path.Combine(DriveFolder, name));
        }

        /// <summary>
        /// Guards against names containing ".." that would resolve outside baseFolder: both paths
        /// are made absolute and the target must start with the base plus a separator, or be the
        /// base itself. Example: base "C:\A" accepts "C:\A\b" but rejects "C:\A\..\B", which
        /// resolves to "C:\B". The unresolved fullName is returned, not the absolute form.
        /// </summary>
        private static string EnsureWithinFolder(string baseFolder, string fullName)
        {
            // The trailing separator is normalised to exactly one, so "C:\AB" is not taken as
            // lying inside "C:\A".
            var basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var targetPath = Path.GetFullPath(fullName);
            if (!targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(targetPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, basePath, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Path resolves outside of " + baseFolder + ": " + fullName);
            return fullName;
        }

        /// <summary>
        /// Turns a server path into a relative Windows path: slashes become backslashes, colons are
        /// dropped, and one leading backslash is removed so Path.Combine does not treat the result
        /// as rooted.
        /// </summary>
        private string NormalizePath(string path)
        {
            // Example: "/Home/a:b/c.txt" becomes "\Home\ab\c.txt" after these two replacements,
            // then "Home\ab\c.txt".
            path = path.Replace("/", "\\");
            path = path.Replace(":", string.Empty);

            if (path.StartsWith("\\"))
                path = path.Remove(0, 1);

            path = EncodingHelper.CorrectPath(path);

            return path;
        }

        /// <summary>
        /// Each call creates a new GUID-named folder under the temporary BrasaRio folder, so two
        /// calls for the same object never share a path. Only that folder is created; subfolders
        /// implied by the object path are not.
        /// </summary>
        public string GetTemporaryLocation(ObjectDescriptor objectToMap)
        {
            if (!Directory.Exists(TempApplicationDataFolder))
                Directory.CreateDirectory(TempApplicationDataFolder);

            var path = objectToMap.Path.ToString().Replace("/", "\\");
            // Drops a version query from the server path, for example "/a/b.docx?version=3"
            // becomes "\a\b.docx".
            if (path.Contains("?version="))
            {
                path = path.Substring(0, path.IndexOf("?version=", StringComparison.InvariantCultureIgnoreCase));
            }
            if (path.StartsWith("\\"))
                path = path.Remove(0, 1);

            var tempFolder = Path.Combine(TempApplicationDataFolder, Guid.NewGuid().ToString());
            Directory.CreateDirectory(tempFolder);

            var fullName = EnsureWithinFolder(tempFolder, Path.Combine(tempFolder, path));
            return fullName;
        }

        /// <summary>
        /// Keeps only the file name of the local path and appends it to the server folder;
        /// Path.GetFileName returns null only for a null argument.
        /// </summary>
        public string ServerDocumentPath(string localName, string serverDestination)
        {
            var fileName = Path.GetFileName(localName);
            if (fileName == null)
                throw new Exception("You should pass file path!");

            // Path.Combine inserts a backslash unless serverDestination already ends with a slash
            // or backslash.
            var fullName = Path.Combine(serverDestination, fileName);
            
            return fullName;
        }
        
        /// <summary>
        /// Inverse of LocalName for the common case: the first occurrence of the connection folder
        /// is cut out and backslashes become slashes, so ConnectionDataFolder + "\Home\a.txt" gives
        /// "/Home/a.txt". If the connection folder is not in the path, IndexOf returns -1 and
        /// Remove throws ArgumentOutOfRangeException.
        /// </summary>
        public string ServerName(string localPath)
        {
            return localPath.Remove(localPath.IndexOf(ConnectionDataFolder, StringComparison.InvariantCulture), ConnectionDataFolder.Length)
                .Replace("\\", "/");
        }
        #endregion ExtendedPaths


        public CheckFileResult CheckFile(string fileName)
        {
            // Defaults describe a missing file: size -1 and the earliest possible modification
            // time; IsReadonly and Created keep their default values.
            var result = new CheckFileResult
            {
                Exists = false,
                FileSize = -1,
                LastModified = DateTimeOffset.MinValue
            };

            if (File.Exists(fileName))
            {
                result.Exists = true;
                var file = new FileInfo(fileName);
                result.FileSize = file.Length;
                // UTC times are used so the values can be compared without time zone conversion.
                result.LastModified = file.LastWriteTimeUtc;
                result.IsReadonly = file.Attributes.HasFlag(FileAttributes.ReadOnly);
                result.Created = file.CreationTimeUtc;
            }

            return result;
        }
        
        public bool CheckFolder(string folderName)
        {
            return Directory.Exists(folderName);
        }

        public void CreateApplicationDataFolder()
        {
            // Same folder as ApplicationDataFolder, computed afresh instead of through the cached
            // property.
            if (!Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BrasaRio")))
            {
                Directory.CreateDirectory(
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BrasaRio"));
            }
        }

        /// <summary>
        /// Saves with the current time as the modification time; together with the message from the
        /// four-argument overload, this publishes FileChanged twice, both times with the unprefixed
        /// name.
        /// </summary>
        public void SaveFile(string fileName, Stream stream, bool readOnly)
        {
            try
            {
                SaveFile(PrefixLongPath(fileName), stream, DateTimeOffset.Now, readOnly);
            }
            finally
            {
                messageHub.Publish(new FileChanged{Path = fileName});
            }
        }

        public void CreateFolder(string localPath)
        {
            // The existence check uses the path as given, while creation uses the prefixed form so
            // that long paths can be created.
            if (!string.IsNullOrEmpty(localPath) && !Directory.Exists(localPath))
            {
                Directory.CreateDirectory(PrefixLongPath(localPath));
            }
        }

        /// <summary>
        /// Deletion errors are swallowed and the caller is not told whether the file is gone;
        /// errors from reading or changing the attributes before the try block still reach the
        /// caller.
        /// </summary>
        private void FileDelete(string fileName, bool notify = true)
        {
            if (!File.Exists(fileName))
                return;

            var attributes = File.GetAttributes(fileName);

            // File.Delete refuses read-only files, so the flag is cleared first while the other
            // attributes are kept.
            if ((attributes & FileAttributes.ReadOnly) != 0)
            {
                attributes = RemoveAttribute(attributes, FileAttributes.ReadOnly);
                File.SetAttributes(fileName, attributes);
            }

            try
            {
                File.Delete(fileName);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            finally
            {
                // Sent in finally, so listeners hear about the path even when the delete failed.
                if (notify)
                {
                    messageHub.Publish(new FileChanged {Path = fileName});
                }
            }
        }

        /// <summary>
        /// Lets directory enumerations pass FileInfo objects while still getting long-path
        /// handling.
        /// </summary>
        private void FileDelete(FileInfo file, bool notify = true)
        {
            string path = PrefixLongPath(file.FullName);
            FileDelete(path, notify);
        }

        private static FileAttributes RemoveAttribute(FileAttributes attributes, FileAttributes attributesToRemove)
        {
            // Example: ReadOnly|Archive with ReadOnly removed leaves Archive.
            return attributes & ~attributesToRemove;
        }

        /// <summary>
        /// Writes the stream from its start, sets the modification time, and optionally marks the
        /// file read-only. An exception is logged and passed on to the caller.
        /// </summary>
        public void SaveFile(string fileName, Stream stream, DateTimeOffset lastModified, bool readOnly)
        {
            try
            {
                // The prefixed path is used for all file operations, while fileName is used for
                // the folder lookup, logging and the message.
                var path = PrefixLongPath(fileName);

                // Make sure folder exists
                if (!File.Exists(path))
                {
                    var fileDir = Path.GetDirectoryName(fileName);
                    if (!string.IsNullOrEmpty(fileDir))
                    {
                        string longPath = PrefixLongPath(fileDir);
                        if (!Directory.Exists(longPath))
                        {
                            Directory.CreateDirectory(longPath);
                        }
                    }
                }

                // Set whenever the file already exists, after any read-only flag is cleared, so
                // the check below passes for both new and existing files and the content is always
                // written.
                var overwrite = false;

	            if (File.Exists(path))
	            {
		            var attributes = File.GetAttributes(path);

		            if ((attributes & FileAttributes.ReadOnly) != 0)
		            {
			            attributes = RemoveAttribute(attributes, FileAttributes.ReadOnly);
			            File.SetAttributes(path, attributes);
			            overwrite = true;
		            }
		            else
		            {
			            overwrite = true;
		            }
	            }

	            if (!File.Exists(path) || overwrite)
                {
                    // Requires a seekable stream; a stream that cannot seek throws
                    // NotSupportedException, which is logged and rethrown below.
                    stream.Seek(0, SeekOrigin.Begin);
                    // FileMode.Create truncates an existing file; FileShare.Read lets other
                    // readers open it during the copy.
                    using (var outputFileStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read))
                    {
                        stream.CopyTo(outputFileStream);
                    }
                    // Set after the stream is closed, because writing through the stream would
                    // update the time again; the offset is converted to local time for this API.
                    File.SetLastWriteTime(path, lastModified.LocalDateTime);
                    // This replaces all attributes with ReadOnly alone rather than adding the
                    // flag.
                    if (readOnly)
                        File.SetAttributes(path, FileAttributes.ReadOnly);
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Error writing to " + fileName);
                throw;
            }
            finally
            {
                messageHub.Publish(new FileChanged {Path = fileName});
            }
        }
        /// <summary>
        /// FileShare.ReadWrite allows opening a file that another process has open for writing; the
        /// caller owns and must dispose the stream.
        /// </summary>
        public Stream ReadFileContent(string fileName)
        {
            return new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        /// <summary>
        /// Unlike ReadFileContent, this fails if another process holds the file open for writing.
        /// </summary>
        public Stream LoadFile(string fileName)
        {
            return new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
        } 

        
        /// <summary>
        /// Returns the MD5 hash as 32 lowercase hex digits; for example the bytes AB 01 become
        /// "ab01". The file is opened with ReadWrite sharing, so files open in other programs can
        /// still be hashed.
        /// </summary>
        public string FileChecksum(string fileName)
        {
            if (!File.Exists(fileName))
            {
                throw new Exception(fileName + " not found!");
            }
            var info = new FileInfo(fileName);
            using (var md5 = MD5.Create())
            {
                using (var stream = info.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    var hash = md5.ComputeHash(stream);
                    // Convert the byte array to hexadecimal string
                    return BitConverter.ToString(hash).Replace("-", ""). ToLowerInvariant();

                }
            }
        }

        /// <summary>
        /// Ordinal, case-sensitive comparison, so a server checksum in uppercase hex always counts
        /// as changed.
        /// </summary>
        public bool DocumentChecksumIsChanged(string fileName, string serverCheckSum)
        {
            string localCheckSum = FileChecksum(fileName);
            return localCheckSum != serverCheckSum;
        }

        public List<string> ListFiles(string folderName)
        {
            return ListFiles(folderName, "*", true);
        }

        /// <summary>
        /// The extension is given without a dot: "txt" becomes the pattern "*.txt". With a
        /// three-letter extension, Directory.GetFiles also matches longer extensions that begin
        /// with it.
        /// </summary>
        public List<string> ListFiles(string folderName, string extension)
        {
            return ListFiles(folderName, "*." + extension, true);
        }

        public List<string> ListFolderFiles(string folderName)
        {
            return ListFiles(folderName, "*", false);
        }

        public List<string> ListFolderFiles(string folderName, string extension)
        {
            return ListFiles(folderName, "*." + extension, false);
        }

        /// <summary>
        /// Throws rather than returning an empty list when the folder is missing; the returned
        /// paths are full paths built on folderName.
        /// </summary>
        private List<string> ListFiles(string folderName, string searchPattern, bool recursive)
        {
            if (!Directory.Exists(folderName))
            {
                throw new Exception(folderName + " does not exist!");
            }
            var result = new List<string>();

            if (recursive)
            {
                result.AddRange(Directory.GetFiles(folderName, searchPattern, SearchOption.AllDirectories));
            }
            else
            {
                result.AddRange(Directory.GetFiles(folderName, searchPattern));
            }
            return result;
        }
         
        public List<string> ListSubFolders(string folderName)
        {
            return ListFolders(folderName, true);
        }

        public List<string> ListOnlyChildFolders(string folderName)
        {
            return ListFolders(folderName, false);
        }

        private List<string> ListFolders(string folderName, bool recursive)
        {
            if (!Directory.Exists(folderName))
            {
                throw new Exception(folderName + " does not exist!");
            }

            var allFolders = recursive ? Directory.GetDirectories(folderName, "*", SearchOption.AllDirectories) : Directory.GetDirectories(folderName, "*");

            // Every folder path ends with a backslash, so callers comparing against these paths,
            // such as RemoveFilesAndFolders, must use the same form.
            var result = allFolders.Select(directory => directory.EndsWith("\\") ? directory : directory + "\\").ToList();

            return result;
        }

        /// <summary>
        /// Deletes the mapped local file, then walks up the descriptor's parent chain removing
        /// folders left empty; nothing happens if the file does not exist locally.
        /// </summary>
        public void RemoveFile(ObjectDescriptor fileDescriptor, bool notify)
        {
            var fullFileName = LocalName(fileDescriptor);
            if (File.Exists(fullFileName))
            {
                FileDelete(fullFileName, notify);
                RemoveEmptyParentFolders(fileDescriptor.Parent);
            }
        }

        /// <summary>
        /// Deletes every file and folder under the connection's Contents and Home folders that is
        /// not in the checkout list or the excluded paths; entries whose names start with a dot are
        /// kept.
        /// </summary>
        public void RemoveReadonlyFiles(List<ObjectDescriptor> checkoutObjects, List<string> excludedPaths)
        {
            // Documents are compared in prefixed form because DeleteRecursive prefixes each
            // enumerated file before the lookup.
            var checkedOutFiles = checkoutObjects
                .Where(o => o.Type == ObjectType.Document)
                .Select(o => PrefixLongPath(LocalName(o)))
                .ToList();

            // Folders are compared in unprefixed form against DirectoryInfo.FullName.
            var checkedOutFolders = checkoutObjects
                .Where(o => o.Type == ObjectType.Folder)
                .Select(LocalName)
                .ToList();

            string contentFolder = Path.Combine(ConnectionDataFolder, "Contents");
            
            // Excluded entries are server paths mapped through LocalName, then compared against
            // each file's full name, so they only keep files at exactly those paths.
            var excludedFolders = excludedPaths?.Select(p => LocalName(new ObjectDescriptor { Path = new DavPath(p) })).ToList();
            if (excludedFolders == null)
                excludedFolders = new List<string>();

            if (Directory.Exists(contentFolder))
                DeleteRecursive(contentFolder, checkedOutFiles, checkedOutFolders, excludedFolders);

            string homeFolder = Path.Combine(ConnectionDataFolder, "Home");
            if (Directory.Exists(homeFolder))
                DeleteRecursive(homeFolder, checkedOutFiles, checkedOutFolders, excludedFolders);
        }

        private void DeleteRecursive(string path, List<string> checkedOutFiles, List<string> checkedOutFolders, List<string> excludedLocalPaths)
        {
            DeleteRecursive(new DirectoryInfo(PrefixLongPath(path)), checkedOutFiles, checkedOutFolders, excludedLocalPaths);
        }

        /// <summary>
        /// Works bottom-up: unwanted files in this folder are deleted first, then each subfolder
        /// not in the checked-out list is processed recursively and removed if that left it empty.
        /// Checked-out subfolders are filtered out and not visited at all.
        /// </summary>
        private void DeleteRecursive(DirectoryInfo directory, List<string> checkedOutFiles, List<string> checkedOutFolders, List<string> excludedLocalPaths)
        {
            var filesToDelete = directory.EnumerateFiles("*", SearchOption.TopDirectoryOnly)
                .Where(file => !checkedOutFiles.Contains(PrefixLongPath(file.FullName)) && !excludedLocalPaths.Contains(file.FullName) && !file.Name.StartsWith(".")); 

            // A failure on one file is logged and the loop moves on to the next file.
            foreach (var file in filesToDelete)
            {
                try
                {
                    Log.Logger.Information("Deleting unchecked out file: " + file.FullName);
                    FileDelete(file, true);
                }
                catch (Exception e)
                {
                    Log.Logger.Error(e, "Error Deleting non checked out file: " + file.FullName);
                }
            }

            var foldersToDelete = directory.EnumerateDirectories("*", SearchOption.TopDirectoryOnly)
                .Where(folder => !checkedOutFolders.Contains(folder.FullName) && !folder.Name.StartsWith("."));

            foreach (var subDir in foldersToDelete)
            {
                // A folder whose name is blank is deleted together with everything in it, without
                // checking its contents against the lists.
                if (String.IsNullOrWhiteSpace(subDir.Name))
                {
                    try
                    {
                        Log.Logger.Information($"Deleting folder with blank name \"{subDir.FullName}\"");
                        subDir.Delete(true);
                    }
                    catch (Exception ex)
                    {
                        Log.Logger.Error(ex, $"Error deleting folder with blank name: \"{subDir.FullName}\"");
                    }
                    continue;
                }

                // process sub folder which has been checked out
                DeleteRecursive(subDir, checkedOutFiles, checkedOutFolders, excludedLocalPaths);

                // delete unchecked out folder if empty
                if (subDir.EnumerateFileSystemInfos().Any() == false)
                {
                    try
                    {
                        Log.Logger.Information("Deleting empty unchecked out " + subDir.FullName);
                        // Non-recursive delete, which fails if something appeared in the folder
                        // after the emptiness check; that failure is only logged.
                        subDir.Delete(false);
                    }
                    catch (Exception e)
                    {
                        Log.Logger.Error(e, "Error deleting unchecked out directory: " + subDir.FullName);
                    }
                }
            }
        }       

        /// <summary>
        /// Unlike RemoveFile, no parent folders are pruned.
        /// </summary>
        public void RemoveLocalFile(string localPath)
        {
            if (File.Exists(localPath))
                FileDelete(localPath, true);
        }

        public string FolderName(string localPath)
        {
            // Returns the last segment of the path; the path does not have to exist.
            return new DirectoryInfo(localPath).Name;
        }

        public string GetParentPath(string localPath)
        {
            // Null for a root path such as "C:\".
            return new DirectoryInfo(localPath).Parent?.FullName;
        }

        public string DocumentName(string localPath)
        {
            return new FileInfo(localPath).Name;
        }

        public string DocumentBaseName(string path)
        {
            return Path.GetFileNameWithoutExtension(path);
        }

        /// <summary>
        /// Returns the extension with its dot, for example ".txt", or the empty string when the
        /// path has none or Path.GetExtension throws.
        /// </summary>
        public string FileExtension(string path)
        {
            try
            {
                return Path.GetExtension(path);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Lets the user pick several existing files; a cancelled dialog yields an empty list.
        /// </summary>
        public List<string> OpenFileFolderDialogAndGetSelected()
        {
            var ofd = new CommonOpenFileDialog
            {
                Multiselect = true,
                AllowNonFileSystemItems = false,
                EnsureFileExists = true,
                EnsurePathExists = true,
                EnsureReadOnly = false,
                EnsureValidNames = true,
                AllowPropertyEditing = false
            };
            if (ofd.ShowDialog() == CommonFileDialogResult.Ok)
                return ofd.FileNames.ToList();
            return new List<string>();
        }

        /// <summary>
        /// A cancelled dialog yields null rather than an empty string.
        /// </summary>
        public string SearchForFileAndGetSelected()
        {
            var ofd = new CommonOpenFileDialog
            {
                Multiselect = false
            };
            if (ofd.ShowDialog() == CommonFileDialogResult.Ok)
                return ofd.FileName;
            return null;
        }

        /// <summary>
        /// Overwrites an existing destination; the notification is sent from finally even if the
        /// copy throws.
        /// </summary>
        public void CopyFile(string sourcePath, string destinationPath, bool notify = true)
        {
            try
            {
                File.Copy(sourcePath, destinationPath, true);
            }
            finally
            {
                if (notify)
                {
                    messageHub.Publish(new FileChanged{Path = destinationPath});
                }
            }
        }

        /// <summary>
        /// Copies the whole tree; the notification names only the destination root.
        /// </summary>
        public void CopyFolder(string sourcePath, string destinationPath, bool notify = true)
        {
            try
            {
                CopyAll(new DirectoryInfo(sourcePath), new DirectoryInfo(destinationPath));
            }
            finally
            {
                if (notify)
                {
                    messageHub.Publish(new FileChanged{Path = destinationPath});
                }
            }
        }

        /// <summary>
        /// Depth-first copy that overwrites existing files and also recreates empty subfolders;
        /// files already in the target but absent from the source are kept.
        /// </summary>
        private void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            Directory.CreateDirectory(target.FullName);

            // Copy each file into the new directory.
            foreach (FileInfo fi in source.GetFiles())
            {
                fi.CopyTo(Path.Combine(target.FullName, fi.Name), true);
            }

            // Copy each subdirectory using recursion.
            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                // CreateSubdirectory returns the existing folder when it already exists.
                DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                CopyAll(diSourceSubDir, nextTargetSubDir);
            }
        }
 
        /// <summary>
        /// Walks up one parent per call and stops at a missing descriptor, a missing folder or the
        /// first folder that still has content. Example: after Home\a\b\x.txt is removed, an empty
        /// b is deleted, then a is checked.
        /// </summary>
        private void RemoveEmptyParentFolders(ObjectDescriptor folderDescriptor)
        {
            if (folderDescriptor is null)
                return;

            var localParent = LocalName(folderDescriptor);

            if (Directory.Exists(localParent) &&
                !Directory.EnumerateFiles(localParent).Any() &&
                !Directory.EnumerateDirectories(localParent).Any())
            {
                Directory.Delete(localParent);
                RemoveEmptyParentFolders(folderDescriptor.Parent);
            }
        }
  
        /// <summary>
        /// Deletes every file and subfolder under localFolderName, at any depth, whose full path is
        /// not in foundObjectPaths; matching is exact and case-sensitive, and folder entries must
        /// end with a backslash to match.
        /// </summary>
        public void RemoveFilesAndFolders(List<string> foundObjectPaths, string localFolderName)
        {
            if (!Directory.Exists(localFolderName))
                return;

            var localFiles = ListFiles(localFolderName);
            var localSubFolders = ListSubFolders(localFolderName);
            var filesToDelete = localFiles.Where(f => foundObjectPaths.All(path => path != f)).ToList();
            var foldersToDelete = localSubFolders.Where(f => foundObjectPaths.All(path => path != f)).ToList();

            filesToDelete.ForEach(x =>
            {
                // Uses the default notify, so each deleted file publishes FileChanged.
                FileDelete(x);
            });

            foldersToDelete.ForEach(d =>
            {
                // Checked because a folder deleted earlier in this loop may have taken its nested
                // folders with it.
                if (Directory.Exists(d))
                {
                    Directory.Delete(d, true);
                }
            });
        }

        /// <summary>
        /// Zips into a new GUID-named temporary folder so concurrent calls don't collide. With
        /// includeBaseDirectory set, "C:\x\Docs" yields Docs.zip whose entries start with "Docs/".
        /// The zip file and its folder are left in place after the call.
        /// </summary>
        public string ZipFolder(string folderPath)
        {
            var zipFileName = FolderName(folderPath) + ".zip";
            var workFolder = Path.Combine(Path.GetTempPath(), $"BrasaRioZip{Guid.NewGuid()}");
            CreateFolder(workFolder);
            var zipPath = Path.Combine(workFolder, zipFileName);

            ZipFile.CreateFromDirectory(folderPath, zipPath, CompressionLevel.Optimal, true);

            return zipPath;
        }
        
        /// <summary>
        /// Opening with ReadWrite sharing only fails when another holder denies reading; a missing
        /// file also throws an IOException and so counts as unreadable. Other exceptions, such as
        /// UnauthorizedAccessException, reach the caller.
        /// </summary>
        public bool CannotReadFrom(string filePath)
        {
            var file = new FileInfo(filePath);

            try
            {
                using (file.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
        }
        
        /// <summary>
        /// Any failure, including a missing file, a read-only flag or access denial, is reported as
        /// true.
        /// </summary>
        public bool CannotWriteTo(string filePath)
        {
            var file = new FileInfo(filePath);

            try
            {
                using (file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// CreateDirectory also creates missing parent folders; these paths get no long-path
        /// prefix.
        /// </summary>
        public void CreateFolders(List<string> folderPaths)
        {
            foreach (var folderPath in folderPaths)
            {
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
            }
        }

        /// <summary>
        /// ORs the flag in, keeping the other attributes, unlike the read-only branch of SaveFile.
        /// </summary>
        public void SetFileToReadonly(string localName)
        {
            FileAttributes attributes = File.GetAttributes(localName);
            attributes = attributes | FileAttributes.ReadOnly;
            File.SetAttributes(localName,attributes);
        }

        public void SetFileToWritable(string localName)
        {
            FileAttributes attributes = File.GetAttributes(localName);
            attributes = attributes & ~FileAttributes.ReadOnly;
            File.SetAttributes(localName, attributes);

        }

        /// <summary>
        /// Builds a breadcrumb for a slash-separated path, returning null for a null path or one of
        /// length 1 or less. Short paths only lose their first character: "/Home/Reports" becomes
        /// "Home &gt; Reports". Longer paths are built by shortening segments to lengthFolderName
        /// characters plus "...", and once the text plus the last segment would reach the length
        /// limit, " ... " and the full last segment are appended instead.
        /// </summary>
        public string ShortDisplayPath(string path, int length, int lengthFolderName)
        {
            if (path?.Length > 1)
            {
	            if (path.Length < length)
		            return path.Remove(0, 1).Replace("/", " > ");
	            else
	            {
		            var endsWithSlash = path.EndsWith("/");

		            // With a trailing slash, Split leaves an empty last element, so the last real
		            // folder sits one position earlier.
		            var slashesCount = endsWithSlash ? 2 : 1;

                    var folders = path.Split('/');

                    var resultFolder = "";

                    var lastFolder = folders[folders.Length - slashesCount].Length < lengthFolderName ? folders[folders.Length - slashesCount] : folders[folders.Length - slashesCount].Substring(0, lengthFolderName) + "...";

                    // Example with length 20 and lengthFolderName 6 on
                    // "/Home/Projects/Alpha/Reports/": lastFolder is "Report...", and the parts
                    // "", "Home" and "Projec..." fit (16 + 9 < 20). At "Alpha", 16 + 9 >= 20,
                    // which gives "Home > Projec... ... Reports".
                    for (int i = 0; i < folders.Length; i++)
                    {
                        var currentFolder = folders[i].Length < lengthFolderName ? folders[i] : folders[i].Substring(0, lengthFolderName) + "...";
                        if (resultFolder.Length + lastFolder.Length < length)
                        {
                            // The leading empty element from the first slash adds nothing and no
                            // separator, so the text does not start with " > ".
                            resultFolder = resultFolder.Length > 0 ? resultFolder + " > " : resultFolder;
                            resultFolder += currentFolder;
                        }
                        else
                        {
                            resultFolder = resultFolder + " ... " + folders[folders.Length - slashesCount];
                            break;
                        }
                    }
                    return resultFolder;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// FileInfo.Length throws FileNotFoundException for a missing file.
        /// </summary>
        public long FileSize(string fileName)
        {
            var file = new FileInfo(fileName);
            return file.Length;
        }

        /// <summary>
        /// Depth-first: files go through FileDelete, which clears read-only flags and swallows
        /// delete errors, then subfolders, then this folder. The final non-recursive delete throws
        /// if a file could not be removed.
        /// </summary>
        public void RemoveFolder(string localPath, bool notify)
        {
            if (Directory.Exists(localPath))
            {
                foreach (var file in Directory.GetFiles(localPath))
                    FileDelete(file, notify);

                foreach (var folder in Directory.GetDirectories(localPath))
                    RemoveFolder(folder, notify);

                Directory.Delete(localPath);
            }
        }

        /// <summary>
        /// Documents are removed through RemoveFile, which also prunes empty parent folders;
        /// folders are emptied and deleted like RemoveFolder but from their mapped local path, and
        /// their parent folders are not pruned.
        /// </summary>
        public void RemoveObject(ObjectDescriptor fileDescriptor, bool notify)
        {
           // Types other than Document and Folder are ignored.
           if (fileDescriptor.Type == ObjectType.Document)
                RemoveFile(fileDescriptor, notify);

            if (fileDescriptor.Type == ObjectType.Folder)
            {
                var localName = LocalName(fileDescriptor);
                if (Directory.Exists(localName))
                {

                    foreach (var file in Directory.GetFiles(localName))
                        FileDelete(file, notify);

                    foreach (var folder in Directory.GetDirectories(localName))
                        RemoveFolder(folder, notify);

                    // Non-recursive delete; it throws if any file inside could not be removed
                    // above.
                    Directory.Delete(localName);
                }
            }
        }
    }
}

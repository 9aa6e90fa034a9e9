/*
 * Implements the client-side notification, preview, file-system and metadata interfaces over the
 * real disk and an in-memory list, so service code can run without a UI. NotificationHelper
 * records each message in one static list that tests can read. FileSystemHelper roots every folder
 * at the static Root, which must be set before any path is built. It takes the per-connection
 * folder from the lazily resolved context's connection name. LocalName and ServerName map between
 * server paths and files under that folder, with '/' as separator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;

// Test doubles of the client's UI-side helpers (011 and 009 register the real ones), under the names ServicesModule registers.
namespace BrasaRio.Client.Core.Concrete.Helpers
{
	public class NotificationHelper : INotificationHelper
	{
		/// <summary>
		/// Static, so every instance in the process appends to the same list; nothing here clears
		/// it, so entries build up across tests.
		/// </summary>
		public static readonly List<string> Shown = new List<string>();
		/// <summary>
		/// Only the body is recorded, prefixed by its kind; the title is dropped.
		/// </summary>
		public void ShowWarning(string body, string title) => Shown.Add("warning: " + body);
		public void ShowError(string body, string title) => Shown.Add("error: " + body);
		public void ShowDownloadQuotaMessage() => Shown.Add("quota");
		public void ShowGeneralMessage(string body, string title) => Shown.Add("general: " + body);
	}
}

namespace BrasaRio.Client.Helpers
{
	public class PreviewHelper : IPreviewHelper
	{
		/// <summary>
		/// Returns the requested PDF path without converting or touching either file, so
		/// deleteOriginal has no effect.
		/// </summary>
		public string ConvertDocument(string localPath, string pdfLocalPath, bool deleteOriginal = true) => pdfLocalPath;
		public string GetDocumentExtension(string path) => System.IO.Path.GetExtension(path);
		public string ReplaceExtension(string filename, string newextension) => System.IO.Path.ChangeExtension(filename, newextension);
	}

	/// <summary>The client's local cache under a test folder, with '/' paths (011's helper maps to Windows paths).</summary>
	public class FileSystemHelper : IFileSystemHelper
	{
		/// <summary>
		/// Every folder property derives from this, and Path.Combine throws on a null first
		/// argument, so it must be assigned before any path is read.
		/// </summary>
		public static string Root;
		/// <summary>
		/// Resolved only when ConnectionDataFolder is first read, so the context may be built after
		/// this helper.
		/// </summary>
		private readonly Lazy<IContext> context;
		public FileSystemHelper(Lazy<IContext> context) => this.context = context;
		public string ApplicationDataFolder => Path.Combine(Root, "BrasaRio");
		public string DriveFolder => Path.Combine(Root, "Drive");
		/// <summary>
		/// A null connection name falls back to empty, which makes this the application data folder
		/// itself.
		/// </summary>
		public string ConnectionDataFolder => Path.Combine(ApplicationDataFolder, context.Value.ConnectionName ?? string.Empty);
		public string ImagesDataFolder => Path.Combine(ConnectionDataFolder, "BrasaRioConfig", "Images");
		public string TempApplicationDataFolder => Path.Combine(Root, "Temp");
		public string ShortPath(string path) => path;
		public bool CheckPathLength(string path) => true;
		/// <summary>
		/// Drops any query after '?' and the leading '/' so Combine appends instead of returning
		/// the rooted server path; e.g. /Contents/A/x.txt?v=2 becomes &lt;connection
		/// folder&gt;/Contents/A/x.txt.
		/// </summary>
		public string LocalName(ObjectDescriptor o) => Path.Combine(ConnectionDataFolder, o.Path.ToString().Split('?')[0].TrimStart('/'));
		/// <summary>
		/// Unlike LocalName, any query part stays in the name.
		/// </summary>
		public string LocalDriveName(ObjectDescriptor o) => Path.Combine(DriveFolder, o.Path.ToString().TrimStart('/'));
		/// <summary>
		/// A fresh GUID folder per call keeps temporary copies of the same document from colliding.
		/// </summary>
		public string GetTemporaryLocation(ObjectDescriptor o) => Path.Combine(TempApplicationDataFolder, Guid.NewGuid().ToString(), Path.GetFileName(LocalName(o)));
		/// <summary>
		/// Cuts as many characters as the connection folder has, keeping the leading separator:
		/// &lt;connection folder&gt;/Contents/x.txt gives /Contents/x.txt; a shorter path throws.
		/// </summary>
		public string ServerName(string localPath) => localPath.Substring(ConnectionDataFolder.Length);
		public string ServerDocumentPath(string localName, string serverDestination) => Path.Combine(serverDestination, Path.GetFileName(localName));
		/// <summary>
		/// A missing file reports size -1 and the minimum timestamp, with Exists left false.
		/// </summary>
		public CheckFileResult CheckFile(string fileName) => !File.Exists(fileName) ? new CheckFileResult { FileSize = -1, LastModified = DateTimeOffset.MinValue }
			: new CheckFileResult { Exists = true, FileSize = new FileInfo(fileName).Length, LastModified = File.GetLastWriteTimeUtc(fileName), IsReadonly = new FileInfo(fileName).IsReadOnly };
		public bool CheckFolder(string folderName) => Directory.Exists(folderName);
		public void CreateApplicationDataFolder() => Directory.CreateDirectory(ApplicationDataFolder);
		/// <summary>
		/// Stamps the saved file with the current time.
		/// </summary>
		public void SaveFile(string fileName, Stream stream, bool readOnly) => SaveFile(fileName, stream, DateTimeOffset.Now, readOnly);
		public void CreateFolder(string localPath) => Directory.CreateDirectory(localPath);
		public void SaveFile(string fileName, Stream stream, DateTimeOffset lastModified, bool readOnly)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(fileName));
			if (File.Exists(fileName))
			{
				// A read-only file left by an earlier save cannot be opened by File.Create, so its
				// attributes are reset first.
				File.SetAttributes(fileName, FileAttributes.Normal);
			}
			// Rewinds so a stream the caller already read is still copied whole; the stream must
			// be seekable.
			stream.Seek(0, SeekOrigin.Begin);
			using (var output = File.Create(fileName))
			{
				stream.CopyTo(output);
			}
			// Set only after the output is closed, since writing the content would otherwise leave
			// the copy time as the write time.
			File.SetLastWriteTime(fileName, lastModified.LocalDateTime);
			if (readOnly)
			{
				// Replaces all attributes with ReadOnly instead of adding the flag.
				File.SetAttributes(fileName, FileAttributes.ReadOnly);
			}
		}
		public Stream ReadFileContent(string fileName) => File.OpenRead(fileName);
		/// <summary>
		/// Copies the whole file into memory so the returned stream does not keep the file open.
		/// </summary>
		public Stream LoadFile(string fileName) => new MemoryStream(File.ReadAllBytes(fileName));
		public string FileChecksum(string fileName)
		{
			using (var md5 = MD5.Create())
			{
				// Lower-case hex MD5 of the full content with the dashes removed, the form
				// DocumentChecksumIsChanged compares to the server value.
				return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(fileName))).Replace("-", "").ToLowerInvariant();
			}
		}
		/// <summary>
		/// Plain string comparison, so a server checksum differing only in case also counts as
		/// changed.
		/// </summary>
		public bool DocumentChecksumIsChanged(string fileName, string serverCheckSum) => FileChecksum(fileName) != serverCheckSum;
		public List<string> ListFiles(string folderName) => Directory.GetFiles(folderName, "*", SearchOption.AllDirectories).ToList();
		public List<string> ListFiles(string folderName, string extension) => Directory.GetFiles(folderName, "*." + extension, SearchOption.AllDirectories).ToList();
		public List<string> ListFolderFiles(string folderName) => Directory.GetFiles(folderName).ToList();
		public List<string> ListFolderFiles(string folderName, string extension) => Directory.GetFiles(folderName, "*." + extension).ToList();
		/// <summary>
		/// Recursive; each folder gets a trailing '/' to mark it as a folder.
		/// </summary>
		public List<string> ListSubFolders(string folderName) => Directory.GetDirectories(folderName, "*", SearchOption.AllDirectories).Select(d => d + "/").ToList();
		public List<string> ListOnlyChildFolders(string folderName) => Directory.GetDirectories(folderName).Select(d => d + "/").ToList();
		public void RemoveFile(ObjectDescriptor fileDescriptor, bool notify = true) => RemoveLocalFile(LocalName(fileDescriptor));
		public void RemoveReadonlyFiles(List<ObjectDescriptor> checkoutObjects, List<string> excludedPaths)
		{
		}
		public void RemoveLocalFile(string localPath)
		{
			if (File.Exists(localPath))
			{
				// File.Delete fails on a read-only file, so the attribute is cleared first.
				File.SetAttributes(localPath, FileAttributes.Normal);
				File.Delete(localPath);
			}
		}
		public string FolderName(string localPath) => new DirectoryInfo(localPath).Name;
		public string GetParentPath(string localPath) => new DirectoryInfo(localPath).Parent?.FullName;
		public string DocumentName(string localPath) => Path.GetFileName(localPath);
		public string DocumentBaseName(string path) => Path.GetFileNameWithoutExtension(path);
		public string FileExtension(string path) => Path.GetExtension(path);
		public List<string> OpenFileFolderDialogAndGetSelected() => new List<string>();
		public string SearchForFileAndGetSelected() => null;
		/// <summary>
		/// Overwrites an existing destination; notify is ignored.
		/// </summary>
		public void CopyFile(string sourcePath, string destinationPath, bool notify = true) => File.Copy(sourcePath, destinationPath, true);
		public void CopyFolder(string sourcePath, string destinationPath, bool notify = true) => throw new NotSupportedException();
		public void RemoveFilesAndFolders(List<string> foundObjectPaths, string localFolderName)
		{
		}
		public string ZipFolder(string startPath) => throw new NotSupportedException();
		public bool CannotReadFrom(string filePath) => false;
		public bool CannotWriteTo(string filePath) => false;
		public void CreateFolders(List<string> folderPaths) => folderPaths.ForEach(CreateFolder);
		public void SetFileToReadonly(string localName) => File.SetAttributes(localName, FileAttributes.ReadOnly);
		public void SetFileToWritable(string localName) => File.SetAttributes(localName, FileAttributes.Normal);
		public string ShortDisplayPath(string folderPath, int length, int lengthFolderName) => folderPath;
		public long FileSize(string fileName) => new FileInfo(fileName).Length;
		public void RemoveFolder(string localPath, bool notify = true)
		{
			if (Directory.Exists(localPath))
			{
				Directory.Delete(localPath, true);
			}
		}
		/// <summary>
		/// The descriptor may name a document or a folder, so both removals run; each does nothing
		/// when its kind is absent.
		/// </summary>
		public void RemoveObject(ObjectDescriptor fileDescriptor, bool notify = true)
		{
			RemoveLocalFile(LocalName(fileDescriptor));
			RemoveFolder(LocalName(fileDescriptor));
		}
	}

	public class MetadataHelper : IMetadataHelper
	{
		public void RemoveMetadata(string path)
		{
		}
	}
}

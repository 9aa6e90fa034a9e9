/*
 * Wraps local disk work for the client: the application's data folders, mapping between server
 * objects and local paths, saving, reading and checksumming files, listing, copying, removing and
 * zipping, read-only flags and file dialogs. Methods that take an ObjectDescriptor tie server
 * items to local names, while the string overloads work on paths directly. Several removal and
 * copy methods take a notify flag that defaults to true, so a caller that omits it gets notify set
 * to true.
 */
using System;
using System.IO;
using System.Collections.Generic;
using BrasaRio.Services.Models;
using Serilog;

namespace BrasaRio.Services.Abstracts
{
    public interface IFileSystemHelper
    {
        string ApplicationDataFolder { get; }

        string DriveFolder { get; }

        string ConnectionDataFolder { get; }

        string ImagesDataFolder { get; }

        string TempApplicationDataFolder { get; }

        string ShortPath(string path);

        bool CheckPathLength(string path);

        /// <summary>
        /// LocalName, LocalDriveName and GetTemporaryLocation each turn an ObjectDescriptor into a
        /// local path string.
        /// </summary>
        string LocalName(ObjectDescriptor objectToMap);

        string LocalDriveName(ObjectDescriptor objectToMap);

        string GetTemporaryLocation(ObjectDescriptor objectToMap);

        /// <summary>
        /// ServerName and ServerDocumentPath go the other way, from local names to server strings.
        /// </summary>
        string ServerName(string localPath);

        string ServerDocumentPath(string localName, string serverDestination);

        CheckFileResult CheckFile(string fileName);

        bool CheckFolder(string folderName);

        void CreateApplicationDataFolder();

        void SaveFile(string fileName, Stream stream, bool readOnly);

        void CreateFolder(string localPath);

        /// <summary>
        /// Overload of SaveFile that also takes a DateTimeOffset for the last-modified time.
        /// </summary>
        void SaveFile(string fileName, Stream stream, DateTimeOffset lastModified, bool readOnly);

        Stream ReadFileContent(string fileName);

        Stream LoadFile(string fileName);

        string FileChecksum(string fileName);

        /// <summary>
        /// Takes the server's checksum as a string, the same type that FileChecksum returns for a
        /// local file.
        /// </summary>
        bool DocumentChecksumIsChanged(string fileName, string serverCheckSum);

        List<string> ListFiles(string folderName);

        /// <summary>
        /// Each of the listing methods has an overload that adds an extension filter.
        /// </summary>
        List<string> ListFiles(string folderName, string extension);

        List<string> ListFolderFiles(string folderName);

        List<string> ListFolderFiles(string folderName, string extension);

        List<string> ListSubFolders(string folderName);

        List<string> ListOnlyChildFolders(string folderName);

        void RemoveFile(ObjectDescriptor fileDescriptor, bool notify = true);

        void RemoveReadonlyFiles(List<ObjectDescriptor> checkoutObjects, List<string> excludedPaths);

        void RemoveLocalFile(string localPath);

        string FolderName(string localPath);

        string GetParentPath(string localPath);

        string DocumentName(string localPath);

        string DocumentBaseName(string path);

        string FileExtension(string path);

        List<string> OpenFileFolderDialogAndGetSelected();

        string SearchForFileAndGetSelected();

        void CopyFile(string sourcePath, string destinationPath, bool notify = true);

        void CopyFolder(string sourcePath, string destinationPath, bool notify = true);

        void RemoveFilesAndFolders(List<string> foundObjectPaths, string localFolderName);

        string ZipFolder(string startPath);

        bool CannotReadFrom(string filePath);

        bool CannotWriteTo(string filePath);

        void CreateFolders(List<string> folderPaths);

        void SetFileToReadonly(string localName);

        void SetFileToWritable(string localName);

        string ShortDisplayPath(string folderPath, int length, int lengthFolderName);

        long FileSize(string fileName);

        void RemoveFolder(string localPath, bool notify = true);

        void RemoveObject(ObjectDescriptor fileDescriptor, bool notify = true);
    }
}

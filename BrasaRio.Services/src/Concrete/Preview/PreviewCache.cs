/*
 * Keeps document previews on local disk under a root folder, laid out as root, connection name, a
 * per-document alias folder, then one file per version. A single shared instance is reconfigured
 * by every Instance call, which also builds the PreviewMapHelper that keeps each connection's path
 * aliases in its map.json. UpdateCacheAccessed refreshes a file's write time, and CleanCache
 * treats that time as the file's age: it drops files older than MaxCacheTime, trims the oldest
 * remaining files until the total fits MaxCacheSize, then removes emptied folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using Serilog;

namespace BrasaRio.Services.Concrete.Preview
{
    /// <summary>
    ///     Manages the local cache of document previews
    /// </summary>
    public class PreviewCache
    {
        /// <summary>
        ///     Default maximum cache time
        /// </summary>
        private static readonly TimeSpan defaultMaxCacheTime = new TimeSpan(24, 0, 0);

        private static readonly PreviewCache s_instance = new PreviewCache();

        private string cacheRoot;

        private Serilog.ILogger logger;

        private IFileSystemHelper fileSystemHelper;

        private PreviewMapHelper previewMapHelper;

        /// <summary>
        ///     Initializes a new instance of the <c>PreviewCache</c> class.
        /// </summary>
        private PreviewCache()
        {
            // The defaults are 100 MiB (104,857,600 bytes) and 24 hours; callers may change either
            // through the setters.
            MaxCacheSize = DefaultMaxCacheSize;
            MaxCacheTime = DefaultMaxCacheTime;
        }

        /// <summary>
        ///     Gets maximum cache size in Bytes
        /// </summary>
        public long DefaultMaxCacheSize => 100 * 1024 * 1024;

        /// <summary>
        ///     Gets or sets maximum cache size in Bytes
        /// </summary>
        public long MaxCacheSize { get; set; }

        /// <summary>
        ///     Gets maximum document cache time
        /// </summary>
        public TimeSpan DefaultMaxCacheTime => defaultMaxCacheTime;

        /// <summary>
        ///     Gets or sets maximum document cache time
        /// </summary>
        public TimeSpan MaxCacheTime { get; set; }

        /// <summary>
        ///     Gets singleton
        /// </summary>
        /// <param name="root">Root URL</param>
        /// <param name="logger">The logger instance</param>
        /// <param name="fileSystemHelper">The filesystem helper instance</param>
        /// <returns>Instance of singleton</returns>
        public static PreviewCache Instance(string root, Serilog.ILogger logger, IFileSystemHelper fileSystemHelper)
        {
            // Each call overwrites the shared root, logger and helpers, so the most recent
            // caller's settings apply to every holder of the instance.
            s_instance.logger = logger;
            s_instance.cacheRoot = root;
            s_instance.fileSystemHelper = fileSystemHelper;
            s_instance.previewMapHelper = new PreviewMapHelper(root, fileSystemHelper);
            return s_instance;
        }

        /// <summary>
        ///     Clear the cache from all previews files
        /// </summary>
        public void ClearCache()
        {
            // Removes the whole root recursively, each connection's map.json included, so every
            // document gets a new alias folder afterwards.
            Directory.Delete(cacheRoot, recursive: true);
        }

        internal string PreviewCacheFileName(DocumentDetails document, string connectionName)
        {
            // Drops any query or fragment and switches to backslashes; for example,
            // "/Docs/a.pdf?v=2" becomes "\Docs\a.pdf" here and "Docs\a.pdf" once the leading
            // separator is removed below.
            string documentPath = document.Path.Split(new[] {'?', '#'})[0].Replace("/", "\\");
            if (documentPath.StartsWith("\\"))
            {
                documentPath = documentPath.Remove(0, 1);
            }

            string ext = fileSystemHelper.FileExtension(documentPath);
            // The alias is created and saved to the connection's map on first use, so the same
            // document path keeps the same folder across calls.
            string alias = previewMapHelper.GetPathAlias(documentPath, connectionName);
            // The version number names the file, so each version of a document is a separate file
            // in the same alias folder; for example, version 3 yields root\conn\alias\3 followed
            // by the extension.
            return fileSystemHelper.ShortPath(Path.Combine(cacheRoot, connectionName, alias, document.Version.ToString() + ext));
        }

        internal void UpdateCacheAccessed(string filename)
        {
            // CleanCache measures age from this time, so a preview that is read again counts as
            // new rather than as old as its first download.
            File.SetLastWriteTimeUtc(filename, DateTime.UtcNow);
        }

        public void CleanCache()
        {
            if (Directory.Exists(cacheRoot))
            {
                long size = 0;
                // Files within the age limit collect here, ordered oldest first by
                // FileItem.CompareTo, so the size trim below removes the least recently used ones
                // first.
                var files = new SortedSet<FileItem>();
                var delList = new List<string>();
                // Every file under the root, including the per-connection map.json files, takes
                // part in the age and size checks.
                foreach (string filename in Directory.EnumerateFiles(cacheRoot, "*.*", SearchOption.AllDirectories))
                {
                    try
                    {
                        var fullPath = fileSystemHelper.ShortPath(filename);
                        DateTime lastWriteTimeUtc = File.GetLastWriteTimeUtc(fullPath);
                        TimeSpan age = DateTime.UtcNow - lastWriteTimeUtc;

                        if (age > MaxCacheTime)
                        {
                            delList.Add(fullPath);
                        }
                        else
                        {
                            long length = new FileInfo(fullPath).Length;
                            size += length;
                            var item = new FileItem() {age = age, filename = fullPath, size = length};
                            files.Add(item);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A file that cannot be read is logged and skipped; it neither counts
                        // toward the size nor gets deleted.
                        logger.Error(ex, "PreviewCache. Get file last write time error '" + filename + "'");
                    }
                }

                // Delete ancient
                if (size > MaxCacheSize)
                {
                    // Example: with a 100 MiB limit and kept files of 30 MiB (oldest), 50 MiB and
                    // 40 MiB, the size is 120 MiB; removing the 30 MiB file brings it to 90 MiB,
                    // and the loop stops.
                    foreach (FileItem item in files)
                    {
                        delList.Add(item.filename);
                        size -= item.size;
                        if (size <= MaxCacheSize)
                        {
                            break;
                        }
                    }
                }

                // Delete files
                foreach (string filename in delList)
                {
                    try
                    {
                        // Each failure is logged on its own, so one file that cannot be deleted
                        // does not stop the remaining deletions.
                        File.Delete(filename);
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, "PreviewCache. Delete file error '" + filename + "'");
                    }
                }

                var cacheRootShort = fileSystemHelper.ShortPath(cacheRoot);

                // Delete all empty folders recursively
                try
                {
                    // Runs after the file deletions so that folders they emptied go in this same
                    // pass; any exception other than the IOException handled inside ends the sweep
                    // and is logged here.
                    DeleteEmptyFolders(cacheRootShort);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "PreviewCache. Error deleting empty folders");
                }
            }
        }

        /// <summary>
        /// Recurses before testing a folder, so a parent whose only contents were empty subfolders
        /// is deleted in the same walk; the folder passed in is never deleted itself.
        /// </summary>
        private void DeleteEmptyFolders(string root)
        {
            foreach (var dir in Directory.GetDirectories(root))
            {
                var fullPath = fileSystemHelper.ShortPath(dir);
                DeleteEmptyFolders(fullPath);
                try
                {
                    if (Directory.GetFileSystemEntries(fullPath).Length == 0)
                    {
                        Directory.Delete(fullPath);
                    }
                }
                catch (System.IO.IOException exception)
                {
                    // The folder is left in place and the walk continues with the next sibling.
                    logger.Debug(exception, "PreviewCache. Could not delete cache folder {DirName}", fullPath);
                }
            }
        }

        /// <summary>
        ///     Model that represents cached file
        /// </summary>
        private struct FileItem : IComparable
        {
            internal TimeSpan age;
            internal string filename;
            internal long size;

            /// <summary>
            /// Compares the other item's age with this one, the reverse of natural order, so the
            /// SortedSet yields larger ages first.
            /// </summary>
            public int CompareTo(object obj)
            {
                var d = (FileItem)obj;
                return d.age.CompareTo(age);
            }
        }
    }
}

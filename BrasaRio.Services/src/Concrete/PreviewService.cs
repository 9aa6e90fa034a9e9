/*
 * Provides local copies of documents for preview. It downloads a document from the WebDAV server
 * into a preview cache and can produce a PDF version beside it. PdfFromDocument gates work per
 * cache path through a static dictionary of completion sources that all instances share, so
 * concurrent requests for one document wait for the run in progress. Cache hits update the cache's
 * access record instead of downloading again. Every construction obtains the cache through
 * PreviewCache.Instance for a PreviewCache folder under the application data folder, then cleans
 * it.
 */
namespace BrasaRio.Services.Concrete
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Threading.Tasks;
    using Abstracts;
    using Exceptions;
    using Internal;
    using Models;
    using Preview;
    using WebDavClient.Models;
    using WebDavClient.Models.ErrorCodes;

    [ExcludeFromCodeCoverage]
    public class PreviewService : BaseService, IPreviewService
    {
        public PreviewCache Cache;

        private readonly WebDavHelper webDavHelper;

        private readonly IContext context;

        private readonly Serilog.ILogger logger;

        private readonly INotificationHelper notificationHelper;

        private readonly IPreviewHelper previewHelper;

        /// <summary>
        /// Static, so the per-path gate spans every PreviewService instance; a key is present while
        /// work on that cache path runs, and its completion source is completed when the key is
        /// removed.
        /// </summary>
        private static readonly ConcurrentDictionary<string, TaskCompletionSource<bool>> conversionsInProgress = new ConcurrentDictionary<string, TaskCompletionSource<bool>>();

        public PreviewService(IContext context, Serilog.ILogger logger, WebDavHelper webDavHelper, IFileSystemHelper fileSystemHelper, INotificationHelper notificationHelper, IPreviewHelper previewHelper) : base(context, logger)
        {
            this.context = context;
            this.logger = logger;
            this.webDavHelper = webDavHelper;
            this.notificationHelper = notificationHelper;
            this.previewHelper = previewHelper;
            this.Cache = PreviewCache.Instance(Path.Combine(fileSystemHelper.ApplicationDataFolder, "PreviewCache"), logger, fileSystemHelper);
            this.Cache.CleanCache();
        }

        /// <inheritdoc />
        public async Task<string> CacheDocument(DocumentDetails document)
        {
            // The connection name is part of the input to the cache path, and a hit is decided
            // only by whether a file exists at that path.
            var localPath = this.Cache.PreviewCacheFileName(document, this.context.ConnectionName);
            if (!File.Exists(localPath))
            {
                await this.DownloadFileAsync(document.Path.ToString(), localPath);
            }
            else
            {
                this.Cache.UpdateCacheAccessed(localPath);
            }

            return localPath;
        }

        /// <inheritdoc />
        public async Task<string> PdfFromDocument(DocumentDetails document)
        {
            var localPath = this.Cache.PreviewCacheFileName(document, this.context.ConnectionName);
            var pdfLocalPath = this.previewHelper.ReplaceExtension(localPath, ".pdf");

            // Queue conversion for this document if not already
            while (!conversionsInProgress.TryAdd(localPath, new TaskCompletionSource<bool>()))
            {
                // TryAdd fails while another caller holds the gate for this path; the loop waits
                // on that caller's task and tries again. If the holder finished between the two
                // calls, TryGetValue fails and the loop simply retries the add.
                if (conversionsInProgress.TryGetValue(localPath, out var conversionTask))
                {
                    await conversionTask.Task;
                }
            }

            try
            {

                // Check if cache already has pdf
                if (File.Exists(pdfLocalPath))
                {
                    // Refreshes the cached PDF's access record before handing its path back.
                    this.Cache.UpdateCacheAccessed(pdfLocalPath);
                    return pdfLocalPath;
                }

                // Check original document
                if (File.Exists(localPath) && !document.IsAttachment)
                {
                    // Reached when the original is already cached, no PDF exists beside it and the
                    // document is not an attachment; null is returned without converting.
                    return null;
                }

                // Download document if not there
                localPath = await this.CacheDocument(document);

                // Return the document as is if it is a pdf
                if (this.previewHelper.GetDocumentExtension(document.Path.ToString()) == ".pdf")
                {
                    return localPath;
                }
                else
                {
                    // Conversion runs on a thread-pool thread and its result is returned as the
                    // answer; a document that is already a PDF returns its own cached path
                    // instead.
                    return await Task.Run(() => this.previewHelper.ConvertDocument(localPath, pdfLocalPath, true));
                }
            }
            catch (QuotaExceededException quotaExceededException)
            {
                // Quota and download failures reach the caller; every other exception is logged at
                // debug level and yields null.
                throw quotaExceededException;
            }
            catch (CouldNotDownloadException couldNotDownloadException)
            {
                throw couldNotDownloadException;
            }
            catch (Exception ex)
            {
                this.logger.Debug(ex, "Converting {LocalPath}", localPath);
                return null;
            }
            finally
            {
                // Releases the gate and wakes every caller waiting on this path, whether the work
                // succeeded, returned early or threw.
                if (conversionsInProgress.TryRemove(localPath, out var conversionTask))
                {
                    conversionTask.SetResult(true);
                }
            }
        }

        private async Task DownloadFileAsync(string path, string filename)
        {
            // A Forbidden answer is taken as an exceeded download quota and shown to the user
            // before throwing; any other failed result raises CouldNotDownloadException.
            var result = await this.webDavHelper.Client.Get(new DavPath(path), null);
            if (result.ErrorCode == GetErrorCode.Forbidden)
            {
                this.notificationHelper.ShowDownloadQuotaMessage();
                throw new QuotaExceededException("Download Quota Exceeded");
            }

            if (!result.Success)
            {
                throw new CouldNotDownloadException("Could not download file '" + path + "'");
            }

            var stream = result.Body;
            var parentFolder = Path.GetDirectoryName(filename);
            if (parentFolder != null)
            {
                Directory.CreateDirectory(parentFolder);
                try
                {
                    // The body is rewound before copying. On a copy error the partly written file
                    // is deleted and the error is not rethrown, so the caller gets no exception
                    // and no file.
                    stream.Seek(0, SeekOrigin.Begin);
                    using (var fileStream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.Read))
                    {
                        stream.CopyTo(fileStream);
                    }
                }
                catch (Exception)
                {
                    if (File.Exists(filename))
                    {
                        File.Delete(filename);
                    }
                }
            }
        }

        /// <inheritdoc />
        public Dictionary<string, string> GetAttachmentsCachePaths(DocumentDetails[] documents)
        {
            // Maps each attachment name to the cache path it would use, without downloading
            // anything.
            var returnValue = new Dictionary<string, string>();

            foreach (var attachment in documents)
            {
                var key = attachment.Name;
                // A repeated attachment name keeps the last cache path.
                returnValue[key] = this.Cache.PreviewCacheFileName(attachment, this.context.ConnectionName);
            }

            return returnValue;
        }
    }
}

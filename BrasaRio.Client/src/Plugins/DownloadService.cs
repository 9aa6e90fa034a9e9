/*
 * Fetches remote files over HTTP for the client. CheckFile probes a URL with a HEAD request,
 * DownloadFile saves the response body into the helper's temporary application data folder and
 * returns the saved path, and DownloadFileStream returns the body as text. Each call creates and
 * disposes its own HttpClient, so the only state shared between calls is the injected file system
 * helper and logger. Errors are logged and turned into a false, empty or null result instead of
 * being thrown, so callers must check the returned value.
 */
using BrasaRio.Services.Abstracts;
using System;
using System.Text;
using System.Net.Http;
using Serilog;
using System.Threading.Tasks;
using System.IO;

namespace BrasaRio.Client.Plugins
{
    public class DownloadService
    {
        private readonly IFileSystemHelper fileSystemHelper;
        private readonly ILogger logger;

        public DownloadService(IFileSystemHelper fileSystemHelper, ILogger logger)
        {
            this.fileSystemHelper = fileSystemHelper;
            this.logger = logger;
        }

        /// <summary>
        /// Returns true only when the server answers a HEAD request with a 2xx status. It returns
        /// false for an empty URL, a file name mismatch, a non-success status or any exception.
        /// </summary>
        public async Task<bool> CheckFile(string url, string fileName = null)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            try
            {
                // A relative or malformed URL makes the Uri constructor throw; the catch below
                // logs it and the method returns false.
                var uri = new System.Uri(url);
                if (!string.IsNullOrEmpty(fileName))
                {
                    if (string.Compare(fileName, uri.Segments[uri.Segments.Length - 1], System.StringComparison.InvariantCultureIgnoreCase) != 0)
                    {
                        return false;
                    }
                }
                using (var client = new HttpClient())
                {
                    client.BaseAddress = uri;
                    // A request that runs past one minute fails with an exception, which is caught
                    // and logged, so the method gives false.
                    client.Timeout = TimeSpan.FromMinutes(1);
                    var request = new HttpRequestMessage(HttpMethod.Head, uri);
                    var response = await client.SendAsync(request);
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error checking HEAD section of '" + url + "'");
            }            

            return false;
        }

        /// <summary>
        /// An empty URL returns null, while a failed or non-success download returns string.Empty,
        /// so the two results tell different cases apart.
        /// </summary>
        public async Task<string> DownloadFile(string url, string fileName = null)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            try
            {
                using (var client = new HttpClient())
                {
                    var uri = new System.Uri(url);
                    client.BaseAddress = uri;
                    client.Timeout = TimeSpan.FromMinutes(5);
                    // ResponseContentRead buffers the whole body before the call returns, and the
                    // five-minute timeout covers that transfer.
                    var response = await client.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
                    if (response.IsSuccessStatusCode)
                    {
                        var responseStream = await response.Content.ReadAsStreamAsync();

                        var downloadsFolder = fileSystemHelper.TempApplicationDataFolder;
                        // Creates the download folder on first use so that File.Create below has a
                        // directory to write into.
                        if (!Directory.Exists(downloadsFolder))
                        {
                            Directory.CreateDirectory(downloadsFolder);
                        }
                        if (string.IsNullOrEmpty(fileName))
                        {
                            fileName = uri.Segments[uri.Segments.Length - 1];
                        }
                        var filePath = Path.Combine(downloadsFolder, fileName);
                        // File.Create overwrites any earlier download that has the same name in
                        // the folder.
                        using (var fileStream = File.Create(filePath))
                        {
                            using (var sr = new StreamReader(responseStream))
                            {
                                await responseStream.CopyToAsync(fileStream);
                                fileStream.Flush();
                            }
                        }
                        return filePath;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error downloading file form '" + url + "'");
            }
            return string.Empty;
        }

        /// <summary>
        /// Unlike DownloadFile, nothing is written to disk here, and every failure, including an
        /// empty URL, returns null.
        /// </summary>
        public async Task<string> DownloadFileStream(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            try
            {
                using (var client = new HttpClient())
                {
                    var uri = new System.Uri(url);
                    client.BaseAddress = uri;
                    client.Timeout = TimeSpan.FromMinutes(5);
                    var response = await client.GetAsync(uri, HttpCompletionOption.ResponseContentRead);
                    if (response.IsSuccessStatusCode)
                    {
                        using (var responseStream = await response.Content.ReadAsStreamAsync())
                        {
                            // The body is decoded as UTF-8 unless a byte order mark says
                            // otherwise. The return inside the using blocks still disposes the
                            // reader and the stream.
                            using (StreamReader reader = new StreamReader(responseStream, Encoding.UTF8))
                            {
                                return reader.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error downloading stream form '" + url + "'");
            }
            return null;
        }
    }
}

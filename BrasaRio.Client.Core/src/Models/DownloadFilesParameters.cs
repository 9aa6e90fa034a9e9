/*
 * Input for a download: the descriptors to fetch, whether to check them out, an error file count
 * and a log file path.
 */
using System.Collections.Generic;
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Core.Models
{
    public class DownloadFilesParameters
    {
        public List<ObjectDescriptor> ListObjectDescriptor { get; set; }
        public bool CheckOut { get; set; }
        public int ErrorFiles { get; set; }
        public string LogFilePath { get; set; }
    }
}

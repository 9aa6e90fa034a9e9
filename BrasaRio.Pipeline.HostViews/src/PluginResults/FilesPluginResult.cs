/*
 * The result of a multi-item DownloadToTempFolder: a list of file paths and a separate log file
 * path, alongside Success and ErrorMessage.
 */
using System;
using System.Collections.Generic;

namespace BrasaRio.Pipeline.HostViews.PluginResults
{
    [Serializable]
    public class FilesPluginResult : PluginResult
    {
        public List<string> FilesPaths
        {
            get;
            set;
        }
        public string LogFilePath
        {
            get;
            set;
        }
    }
}

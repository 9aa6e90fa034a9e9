/*
 * Plugin result carrying several file paths and a log file path. Both properties start as null.
 */
using System;
using System.Collections.Generic;

namespace BrasaRio.Pipeline.AddInViews.PluginResults
{
    [Serializable]
    public class FilesPluginResult : PluginResult
    {
        public List<string> FilesPaths { get; set; }
        public string LogFilePath { get; set; }

        public FilesPluginResult()
        {
        }
    }
}

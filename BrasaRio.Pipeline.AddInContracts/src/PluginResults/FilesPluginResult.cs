using System;
using System.Collections.Generic;

namespace BrasaRio.Pipeline.AddInContracts.PluginResults
{
    /// <summary>
    /// Result of running plugin that contains files paths as outputs
    /// </summary>
    [Serializable]
    public class FilesPluginResult : PluginResult
    {
        /// <summary>
        /// List of full paths of downloaded files
        /// </summary>
        public List<string> FilesPaths { get; set; }

        /// <summary>
        /// Full path of log file (only for ZIP compressed downloaded)
        /// </summary>
        public string LogFilePath { get; set; }
    }
}

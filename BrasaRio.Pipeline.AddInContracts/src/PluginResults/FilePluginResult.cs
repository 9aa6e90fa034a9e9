using System;

namespace BrasaRio.Pipeline.AddInContracts.PluginResults
{
    /// <summary>
    /// Result of running the plugin that contains file path as an output
    /// </summary>
    [Serializable]
    public class FilePluginResult : PluginResult
    {
        /// <summary>
        /// Full file path
        /// </summary>
        public string FilePath { get; set; }
    }
}

/*
 * Plugin result carrying a single file path. The bool constructor sets Success through the
 * inherited setter.
 */
using System;

namespace BrasaRio.Pipeline.AddInViews.PluginResults
{
    [Serializable]
    public class FilePluginResult : PluginResult
    {
        public string FilePath { get; set; }

        public FilePluginResult()
        {
        }

        public FilePluginResult(bool success)
        {
            Success = success;
        }
    }
}

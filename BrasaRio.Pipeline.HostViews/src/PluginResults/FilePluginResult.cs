/*
 * A result that carries one file path, as returned by ConvertToPDF or a single-item download.
 */
using System;

namespace BrasaRio.Pipeline.HostViews.PluginResults
{
    [Serializable]
    public class FilePluginResult : PluginResult
    {
        public string FilePath
        {
            get;
            set;
        }
    }
}

/*
 * The base result holds a Success flag and an ErrorMessage. The parameterless constructor leaves
 * Success false, so success must be set explicitly.
 */
using System;

namespace BrasaRio.Pipeline.HostViews.PluginResults
{
    [Serializable]
    public class PluginResult
    {
        public bool Success
        {
            get;
            set;
        }

        public string ErrorMessage
        {
            get;
            set;
        }

        public PluginResult()
        {
        }

        public PluginResult(bool success)
        {
            Success = success;
        }
    }
}

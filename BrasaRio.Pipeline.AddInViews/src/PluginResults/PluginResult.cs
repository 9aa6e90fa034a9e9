/*
 * Serializable outcome of a plugin call: a success flag and an error message. The parameterless
 * constructor leaves Success false.
 */
using System;

namespace BrasaRio.Pipeline.AddInViews.PluginResults
{
    [Serializable]
    public class PluginResult
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }

        public PluginResult()
        {
        }

        public PluginResult(bool success)
        {
            Success = success;
        }
    }
}

/*
 * Plugin result carrying a string value. The bool constructor passes success to the base
 * constructor.
 */
using System;

namespace BrasaRio.Pipeline.AddInViews.PluginResults
{
    [Serializable]
    public class StringPluginResult : PluginResult
    {
        public string Value { get; set; }

        public StringPluginResult()
        {
        }

        public StringPluginResult(bool success) : base(success)
        {
        }
    }
}

using System;

namespace BrasaRio.Pipeline.AddInContracts.PluginResults
{
    /// <summary>
    /// Result of running plugin that contains a string result
    /// </summary>
    [Serializable]
    public class StringPluginResult : PluginResult
    {
        /// <summary>
        /// The result
        /// </summary>
        public string Value { get; set; }
    }
}

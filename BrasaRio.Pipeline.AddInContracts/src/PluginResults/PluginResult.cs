using System;

namespace BrasaRio.Pipeline.AddInContracts.PluginResults
{
    /// <summary>
    /// Plugin running result
    /// </summary>
    [Serializable]
    public class PluginResult
    {
        /// <summary>
        /// Plugin running finished successfully or not
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// If Success is false, the field might contains a localized error message
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}

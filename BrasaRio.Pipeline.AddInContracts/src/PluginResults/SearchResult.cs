using System;

namespace BrasaRio.Pipeline.AddInContracts.PluginResults
{
    /// <summary>
    /// Search results
    /// </summary>
    [Serializable]
    public class SearchResult
    {
        /// <summary>
        /// Columns displayed in the results grid, in JSON format
        /// </summary>
        public string Columns { get; set; }

        /// <summary>
        /// Values displayed in the results grid, in JSON format
        /// </summary>
        public string Items { get; set; }
    }
}

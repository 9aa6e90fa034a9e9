using System;

namespace BrasaRio.Pipeline.AddInContracts.Operation
{
    /// <summary>
    /// General parameters whose presense is common in most plugin operation
    /// </summary>
    [Serializable]
    public class OperationParameters
    {
        /// <summary>
        /// If true,  plugin refreshes the BrasaRio explorer view after the operation
        /// </summary>
        public bool RefreshView { get; set; }

        /// <summary>
        /// If the operation requires a human interaction, whether a dialog is displayed at this moment or the request of dialog is dropped
        /// </summary>
        public bool DisplayDialogs { get; set; }
    }
}

using System;

namespace BrasaRio.Pipeline.AddInContracts.Operation
{
    /// <summary>
    /// "CheckOut" operation parameters
    /// </summary>
    [Serializable]
    public class CheckOutParameters : OperationParameters
    {
        /// <summary>
        /// If local file exists and is different than the remote file, it could overwritten 
        /// </summary>
        public bool AskOnOverwrite { get; set; }

        /// <summary>
        /// Was design to use in the compare plugin, to open checked out file in the associated application
        /// </summary>
        public bool OpenCheckedOutFile { get; set; }
    }
}

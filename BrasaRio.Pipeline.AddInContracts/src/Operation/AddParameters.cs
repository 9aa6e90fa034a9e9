using System;

namespace BrasaRio.Pipeline.AddInContracts.Operation
{
    /// <summary>
    /// Parameters of the "Add" file or a folder operation
    /// </summary>
    [Serializable]
    public class AddParameters : OperationParameters
    {
        /// <summary>
        /// If a file exists in the destination folder,
        /// the new file will be tagged wilh the existing file tags (if this switch is on) and then replace the existing file
        /// </summary>
        public bool MergeExisting { get; set; }
    }
}

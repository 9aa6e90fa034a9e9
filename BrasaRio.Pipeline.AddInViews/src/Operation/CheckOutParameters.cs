/*
 * Check-out settings that add an overwrite prompt and opening the file to the common operation
 * flags.
 */
using System;

namespace BrasaRio.Pipeline.AddInViews.Operation
{
    [Serializable]
    public class CheckOutParameters : OperationParameters
    {
        public bool AskOnOverwrite { get; set; }
        public bool OpenCheckedOutFile { get; set; }
    }
}

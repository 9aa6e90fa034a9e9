/*
 * Options for IPluginApi.CheckOut: whether to ask before overwriting and whether to open the
 * checked-out file, plus the inherited flags.
 */
using System;

namespace BrasaRio.Pipeline.HostViews.Operation
{
    [Serializable]
    public class CheckOutParameters : OperationParameters
    {
        public bool AskOnOverwrite
        {
            get;
            set;
        }

        public bool OpenCheckedOutFile
        {
            get;
            set;
        }
    }
}

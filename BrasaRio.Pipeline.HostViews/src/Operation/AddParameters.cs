/*
 * Options for IPluginApi.Add, which adds MergeExisting to the inherited refresh and dialog flags.
 */
using System;

namespace BrasaRio.Pipeline.HostViews.Operation
{
    [Serializable]
    public class AddParameters : OperationParameters
    {
        public bool MergeExisting
        {
            get;
            set;
        }
    }
}

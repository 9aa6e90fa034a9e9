/*
 * Operation parameters for adding items, with a flag for merging with existing items.
 */
using System;

namespace BrasaRio.Pipeline.AddInViews.Operation
{
    [Serializable]
    public class AddParameters : OperationParameters
    {
        public bool MergeExisting { get; set; }
    }
}

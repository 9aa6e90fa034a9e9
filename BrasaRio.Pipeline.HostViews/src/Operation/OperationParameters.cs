/*
 * The base options for item operations; CheckIn and MoveToTrash take it directly, while Add and
 * CheckOut take it through subclasses.
 */
using System;

namespace BrasaRio.Pipeline.HostViews.Operation
{
    [Serializable]
    public class OperationParameters
    {
        public bool RefreshView
        {
            get;
            set;
        }
        public bool DisplayDialogs
        {
            get;
            set;
        }
    }
}

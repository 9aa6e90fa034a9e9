/*
 * Common operation flags: refresh the view and show dialogs.
 */
using System;

namespace BrasaRio.Pipeline.AddInViews.Operation
{
    [Serializable]
    public class OperationParameters
    {
        public bool RefreshView { get; set; }
        public bool DisplayDialogs { get; set; }
    }
}

/*
 * A file name with an abandon callback and boolean skip and undo-checkout callbacks.
 */
using System;

namespace BrasaRio.Client.Core.Models
{
    public class UndoLockOfChangedParameters
    {
        public string FileName { get; set; }
        public Action AbandonRequest { get; set; }
        public Action<bool> SkipDocument { get; set; }
        public Action<bool> UndoCheckout { get; set; }
    }
}

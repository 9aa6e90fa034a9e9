/*
 * Holds a name plus a boolean OnSkip callback and an OnCancel callback.
 */
using System;

namespace BrasaRio.Client.Core.Models
{
    public class CannotRestoreParameters
    {
        public string Name { get; set; }
        public Action<bool> OnSkip { get; set; }
        public Action OnCancel { get; set; }
    }
}

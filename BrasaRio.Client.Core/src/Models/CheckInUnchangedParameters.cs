/*
 * Carries a file name and two boolean callbacks, SetTags and UndoCheckout.
 */
using System;

namespace BrasaRio.Client.Core.Models
{
    public class CheckInUnchangedParameters
    {
        public string FileName { get; set; }
        public Action<bool> SetTags { get; set; }
        public Action<bool> UndoCheckout { get; set; }
    }
}

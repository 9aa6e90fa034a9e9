/*
 * A documents list, a boolean UnlockChangedDocuments callback and a CancelCheckout callback.
 */
using System;
using System.Collections.Generic;
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Core.Models
{
    public class ManagerParameters
    {
        public List<ObjectDescriptor> Documents { get; set; }
        public Action<bool> UnlockChangedDocuments { get; set; }
        public Action CancelCheckout { get; set; }
    }
}

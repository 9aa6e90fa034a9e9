/*
 * A document descriptor with a search callback and a boolean skip callback.
 */
using System;
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Core.Models
{
    public class SearchFileParameters
    {
        public ObjectDescriptor Document { get; set; }
        public Action OnSearch { get; set; }
        public Action<bool> OnSkip { get; set; }
    }
}

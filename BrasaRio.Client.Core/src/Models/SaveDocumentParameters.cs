/*
 * A document descriptor, file name and content stream, plus an OnSave callback that takes a
 * string.
 */
using System;
using System.IO;
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Core.Models
{
    public class SaveDocumentParameters
    {
        public ObjectDescriptor Document { get; set; }
        public string FileName { get; set; }
        public Stream Content { get; set; }
        public Action<string> OnSave { get; set; }
    }
}

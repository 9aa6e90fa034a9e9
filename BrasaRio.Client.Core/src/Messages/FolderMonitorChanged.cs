using BrasaRio.Services.Models;
using BrasaRio.Services.Abstracts;
using System.Collections.Generic;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Message indicating a folder has been changed
    /// </summary>
    public class FolderMonitorChanged : IMessage
    {
        /// <summary>
        /// Changed documents list
        /// </summary>
        public List<ChangedDocumentDescriptor> ChangedDocuments { get; set; }

        /// <summary>
        /// Added to folder documents
        /// </summary>
        public List<MonitoredDocumentDescriptor> AddedDocuments { get; set; }

        /// <summary>
        /// Renamed in folder documents
        /// </summary>
        public List<MonitoredDocumentDescriptor> RenamedDocuments { get; set; }

        /// <summary>
        /// Indicates if existing documents has been added to a folder
        /// </summary>
        public List<ObjectDescriptor> AddedExisistingDocuments { get; set; }
    }
}

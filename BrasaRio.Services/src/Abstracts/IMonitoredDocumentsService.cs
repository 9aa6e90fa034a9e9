/*
 * Checks monitored local paths for documents ready to check in, checks descriptors of added
 * existing files, and lists documents still waiting to be added.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using BrasaRio.Services.Models;

namespace BrasaRio.Services.Abstracts
{
    public interface IMonitoredDocumentsService
    {
        Task<MonitoredDocumentsCheckResult> CheckDocumentsForCheckIn(List<MonitoredPath> localPaths, bool isDriveEnabled);

        Task<List<ObjectDescriptor>> CheckAddedExistingFiles(List<ObjectDescriptor> localPaths);

        Task<List<MonitoredDocumentDescriptor>> ListAwaitingAddDocuments();
    }
}

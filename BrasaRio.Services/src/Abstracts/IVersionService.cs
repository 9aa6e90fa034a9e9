using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Version;

namespace BrasaRio.Services.Abstracts
{
    public interface IVersionService
    {
        Task<VersionResult> CheckOut(IEnumerable<ObjectDescriptor> objects, IProgress progress, IDownloadCallback downloadHelper, IFileOperationCallback fileOperationHelper, bool addToRecent = true);

        Task<VersionResult> UndoCheckOut(IEnumerable<ObjectDescriptor> objects, IProgress progress, IUploadCallback uploadHelper);

        Task<VersionResult> CheckIn(IEnumerable<ObjectDescriptor> objects, bool appendNewVersion, IProgress progress, IUploadCallback uploadHelper, List<UpdateObjectTags> documentTags);

        Task UpdateTags(List<UpdateObjectTags> updateTags, IProgress progress);

        Task<ChangesCheckResult> CheckDocumentsChanges(IEnumerable<ObjectDescriptor> objects, IProgress progress);

        //Returns list of changed documents
        Task<List<ObjectDescriptor>> FilterChangedDocuments(Dictionary<string, ObjectDescriptor> objects, IProgress progress);

        Task<VersionResult> UndoChanges (ObjectDescriptor folder, IProgress progress);

        Task<VersionResult> Download(IEnumerable<ObjectDescriptor> objects, IProgress progress, IDownloadCallback downloadHelper, IFileOperationCallback fileOperationHelper, bool removeMetadata = false, string tempFolder = null);

        Task<string> DownloadVersion(ObjectDescriptor versionObject, IProgress progress, bool removeMetadata = false, bool asReadonly = true);

        Task<Stream> DownloadFileAsStream(ObjectDescriptor document);

        Task<VersionResult> UnlockFolder(ObjectDescriptor folder, IProgress progress);

        Task SyncDocument(ObjectDescriptor file);

        Task<VersionResult> AppendNewVersion(ObjectDescriptor document, Stream newContent, IProgress progress, IUploadCallback uploadHelper, List<UpdateObjectTags> documentTags);
    }
}

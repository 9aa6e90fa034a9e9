/*
 * Works on server documents given as ObjectDescriptor: reading details and tag values, creating a
 * document from a master, uploading local files, checking which documents already exist, and
 * renaming.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Tags;

namespace BrasaRio.Services.Abstracts
{
    public interface IDocumentsService
    {
        Task<DocumentDetails> Details(ObjectDescriptor document);

        Task<List<TagValue>> DocumentTagValues(ObjectDescriptor document);

        /// <summary>
        /// Returns tag values for many documents in one call, keyed by ObjectDescriptor.
        /// </summary>
        Task<Dictionary<ObjectDescriptor, List<TagValue>>> DocumentsTagValues(IEnumerable<ObjectDescriptor> documents);

        Task<ObjectDescriptor> CreateFromMaster(ObjectDescriptor master, string name, ObjectDescriptor destination, List<TagValue> tags, Stream fileContent);

        /// <summary>
        /// fileOperationHelper and filesContents default to null, so a caller can pass only the
        /// file names, destination, tags and progress.
        /// </summary>
        Task<List<ObjectDescriptor>> AddExistingFiles(List<string> localFileNames, ObjectDescriptor destination, List<TagValue> tags, IProgress progress, IFileOperationCallback fileOperationHelper = null, Dictionary<string, MemoryStream> filesContents = null);

        Task<List<CheckoutableObject>> ExistingDocuments(List<ObjectDescriptor> objects);

        Task<bool> AnyExistingDocuments(List<ObjectDescriptor> objects, IProgress progress = null);

        Task Rename(ObjectDescriptor item, string newName, IProgress progress);
    }
}

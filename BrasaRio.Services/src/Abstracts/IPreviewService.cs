/*
 * Caches a document and produces a PDF from it, each returning a string, and maps attachments of
 * several documents to cache paths.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BrasaRio.Services.Models;

namespace BrasaRio.Services.Abstracts
{
    public interface IPreviewService
    {
        Task<string> CacheDocument(DocumentDetails document);

        Task<string> PdfFromDocument(DocumentDetails document);

        Dictionary<string, string> GetAttachmentsCachePaths(DocumentDetails[] documents);
    }
}

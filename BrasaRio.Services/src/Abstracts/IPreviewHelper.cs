/*
 * Converts a local document to a PDF at a given path, with deleteOriginal defaulting to true, and
 * handles file extensions.
 */
using BrasaRio.Services.Models;
using Serilog;

namespace BrasaRio.Services.Abstracts
{
    public interface IPreviewHelper
    {
        string ConvertDocument(string localPath, string pdfLocalPath, bool deleteOriginal = true);

        string GetDocumentExtension(string path);

        string ReplaceExtension(string filename, string newextension);
    }
}

/*
 * Lets download code ask the user how to handle an overwrite, apply one answer to all files, save
 * content under another name, and report a file that can't be accessed.
 */
using System.IO;
using BrasaRio.Services.Models;

namespace BrasaRio.Services.Abstracts
{
    public interface IDownloadCallback
    {
        bool AskOnOverwrite { get; }
        ActionOnOverwrite ActionToAll { get; }
        ActionOnOverwrite ShowDialog(OverwriteFileParameters parameters);
        void ClearAppliedToAll();
        ObjectDescriptor SaveDocumentAs(Stream content, string fileName,  ObjectDescriptor document);
        void ShowFileIsInaccessibleMessage(string documentName);
    }
}

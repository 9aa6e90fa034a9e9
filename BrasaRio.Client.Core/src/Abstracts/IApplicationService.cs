using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using BrasaRio.Client.Core.Models;

namespace BrasaRio.Client.Core.Abstracts
{
    /// <summary>
    /// What the running application offers view models: the shell, the clipboard, files and
    /// reconnecting.
    /// </summary>
    public interface IApplicationService
    {
        void Exit();

        void OpenUrl(Uri url);

        void CopyItemsToClipboard();

        void CopyShareLinkToClipboard(string link);

        void CopyLinksToClipboard(List<ClipboardItem> links);

        bool IsKnowExtension(string extension);

        void OpenFile(string file);

        void OpenFileWith(string file);

        void ShowInFolder(string fileOrFolder);

        bool CheckClipboard();

        List<string> GetClipboardFileNames();

        List<MemoryStream> GetClipboardFiles();

        Stream GetResourceStream(string imageName);

        void RemoveTabShade();

        Task Reconnecting(string connectionName);
    }
}

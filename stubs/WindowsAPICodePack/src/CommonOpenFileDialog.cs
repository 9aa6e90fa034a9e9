// Stand-in of the Windows API Code Pack's CommonOpenFileDialog for building and running the BrasaRio client
// without the vendor's library: files are picked with the WPF open-file dialog, a folder with the Windows
// Forms folder browser (one folder, even when several may be picked).
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public class CommonOpenFileDialog
    {
        private List<string> fileNames = new List<string>();

        public bool Multiselect { get; set; }
        public bool IsFolderPicker { get; set; }
        public bool EnsureFileExists { get; set; }
        public bool EnsurePathExists { get; set; }
        public bool EnsureReadOnly { get; set; }
        public bool EnsureValidNames { get; set; }
        public bool AllowNonFileSystemItems { get; set; }
        public bool AllowPropertyEditing { get; set; }

        public IEnumerable<string> FileNames => fileNames;

        public string FileName => fileNames.FirstOrDefault();

        public CommonFileDialogResult ShowDialog()
        {
            if (IsFolderPicker)
            {
                using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
                {
                    if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                        return CommonFileDialogResult.Cancel;
                    fileNames = new List<string> { dialog.SelectedPath };
                    return CommonFileDialogResult.Ok;
                }
            }

            var files = new OpenFileDialog
            {
                Multiselect = Multiselect,
                CheckFileExists = EnsureFileExists,
                CheckPathExists = EnsurePathExists,
                ReadOnlyChecked = EnsureReadOnly,
                ValidateNames = EnsureValidNames
            };
            if (files.ShowDialog() != true)
                return CommonFileDialogResult.Cancel;
            fileNames = files.FileNames.ToList();
            return CommonFileDialogResult.Ok;
        }
    }
}

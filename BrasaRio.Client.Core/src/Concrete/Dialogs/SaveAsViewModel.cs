/*
 * Lets the user save given content under a new file name in the same local folder as a document.
 * The folder path is resolved once at construction. Save is enabled only while CanSave finds the
 * name free of path separators and not already present on disk. It then writes the content, passes
 * the new full path to the OnSave callback and closes the dialog.
 */
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;
using System.Windows.Input;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class SaveAsViewModel : BaseDialogViewModel
    {
        private readonly IFileSystemHelper fileSystemHelper;
        public string Title { get; }

        public string FileName { get; set; }

        public string Description { get; }

        public ICommand Cancel { get; }

        public ICommand Save { get; }

        public SpinnerViewModel SpinnerModel { get; set; }

        public BlockScreenViewModel BlockScreenModel { get; set; }

        private string LocalFolderPath { get; }

        public SaveAsViewModel(ICommandProvider commandProvider, IFileSystemHelper fileSystemHelper, IDialogsService dialogsService,
            SpinnerViewModel spinnerModel, BlockScreenViewModel blockScreenModel, SaveDocumentParameters parameters)
        {
            this.fileSystemHelper = fileSystemHelper;
            this.SpinnerModel = spinnerModel;
            this.BlockScreenModel = blockScreenModel;
            Title = string.Format(CoreTerms.SaveAs_Tile_Save, parameters.FileName);
            FileName = parameters.FileName;
            Description = CoreTerms.SaveAs_Title_DesiredName;
            // The local folder of the document's parent is computed once and reused by every
            // GetNewLocalName call, both in CanSave and in Save.
            LocalFolderPath = fileSystemHelper.LocalName(parameters.Document.Parent);
            Cancel = commandProvider.CreateRelayCommand(o =>
                {
                    dialogsService.CloseDialog(this);
                }
            );

            Save = commandProvider.CreateRelayCommand(o => CanSave(),
                o =>
                {
                    SpinnerModel.IsBusy = true;
                    BlockScreenModel.IsBusy = true;
                    var localFilename = GetNewLocalName();
                    // Busy flags are reset whether SaveFile and OnSave return normally or throw.
                    try
                    {
                        fileSystemHelper.SaveFile(localFilename, parameters.Content, true);
                        parameters.OnSave?.Invoke(localFilename);
                    }
                    finally
                    {
                        SpinnerModel.IsBusy = false;
                        BlockScreenModel.IsBusy = false;
                    }
                    // This is reached only when SaveFile and OnSave did not throw; on an exception
                    // the busy flags are cleared but the dialog stays open.
                    dialogsService.CloseDialog(this);
                });
        }

        private bool CanSave()
        {
            // Names containing either separator are refused, so FileName cannot reach outside
            // LocalFolderPath.
            if (FileName.Contains("\\") ||
                FileName.Contains("/"))
            {
                return false;
            }

            var localFilename = GetNewLocalName();
            var file = fileSystemHelper.CheckFile(localFilename);
            return !file.Exists;
        }

        private string GetNewLocalName()
        {
            // This is plain concatenation with no separator inserted: a folder path "C:\docs\" and
            // FileName "a.txt" give "C:\docs\a.txt". LocalFolderPath must therefore already end
            // with a separator.
            return LocalFolderPath + FileName;
        }
    }
}

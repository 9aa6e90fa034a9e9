/*
 * Reports that a document's local file could not be found. The user can skip it, skip all such
 * documents, cancel, or locate the file by hand. Each choice closes the dialog first. Skip choices
 * call OnSkip with false for this one document or true for all. A successful search copies the
 * chosen file to the document's local path before calling OnSearch.
 */
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;
using System;
using System.Windows.Input;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class SearchFileViewModel : BaseDialogViewModel
    {
        public string Title => CoreTerms.SearchFile_Title_BrasaRioProblem;

        public string Text { get; }

        public ICommand Skip { get; }

        public ICommand SkipAll { get; }

        public ICommand Search { get; }

        public ICommand Cancel { get; }

        private string DocumentName { get; }

        public SearchFileViewModel(ICommandProvider commandProvider, IFileSystemHelper fileSystemHelper,
            IDialogsService dialogsService, SearchFileParameters parameters)
        {
            // The display name is taken from the document path once and reused both for the
            // message and for matching the file the user picks.
            DocumentName = fileSystemHelper.DocumentName(parameters.Document.Path.ToString());
            Text = string.Format(CoreTerms.SearchFile_Text_CannotChekedIn, DocumentName);

            Skip = commandProvider.CreateRelayCommand(o =>
            {
                dialogsService.CloseDialog(this);
                parameters.OnSkip?.Invoke(false);
            });

            SkipAll = commandProvider.CreateRelayCommand(o =>
            {
                dialogsService.CloseDialog(this);
                parameters.OnSkip?.Invoke(true);
            });

            // Cancel closes without calling OnSkip or OnSearch.
            Cancel = commandProvider.CreateRelayCommand(o => dialogsService.CloseDialog(this));

            Search = commandProvider.CreateRelayCommand(o =>
            {
                var selectedFilename = fileSystemHelper.SearchForFileAndGetSelected();
                dialogsService.CloseDialog(this);

                // A null selection is handled like Skip for this document only.
                if (selectedFilename == null)
                {
                    parameters.OnSkip?.Invoke(false);
                    return;
                }

                // Names are compared ignoring case, so picking "Report.DOCX" for a document named
                // "report.docx" counts as a match.
                if (string.Equals(fileSystemHelper.DocumentName(selectedFilename), DocumentName,
                    StringComparison.OrdinalIgnoreCase))
                {
                    var localName = fileSystemHelper.LocalName(parameters.Document);
                    fileSystemHelper.CopyFile(selectedFilename, localName, true);
                    parameters.OnSearch?.Invoke();
                }
                else
                {
                    // A mismatched name opens an information dialog. OnSkip(false) runs only when
                    // that dialog closes, so the caller is not told until the message is
                    // dismissed.
                    var reloadParams = new InformationParameters
                    {
                        Title = CoreTerms.Common_Text_InvalidFilename,
                        ButtonText = CoreTerms.Common_Button_OK,
                        Text = CoreTerms.SearchFile_Text_SelectedFileDoesNotMatch,
                        CloseAction = () => { parameters.OnSkip?.Invoke(false); }
                    };

                    dialogsService.Open(Dialog.LogoInformation, reloadParams);
                }
            });
        }
    }
}

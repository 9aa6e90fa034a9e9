/*
 * Backs the summary dialog shown after a multi-file operation. It builds one sentence from the
 * error or success count and offers a link that opens the error log. The close button only closes
 * the dialog.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.DialogsControls;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Core;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class LoadResultViewModel : BaseDialogViewModel
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public bool DisplayLogLink { get; set; }
        public ICommand OpenLog { get; set; }
        public ICommand ButtonCommand { get; set; }

        #region View model constructors

        public LoadResultViewModel(IDialogsService dialogsService, ICommandProvider commandProvider, LoadResultParamerters parameters)
        {
            Title = parameters.Title;

            // Errors take precedence. For example, ErrorFiles = 3 with Operation "Download" gives
            // "3", the plural file word, and the failure text formatted with "download". With
            // ErrorFiles = 0 and SuccessFiles = 1, it gives "1", the singular file word,
            // "download" and the success text. A count of 1 picks the singular word; any other
            // count, including 0, picks the plural.
            Text = parameters.ErrorFiles > 0 
                ? $"{parameters.ErrorFiles} {(parameters.ErrorFiles == 1 ? CoreTerms.Common_Text_File : CoreTerms.Common_Text_Files)} {string.Format(CoreTerms.LoadResult_Text_FailedTo, parameters.Operation.ToLower())}"
                : $"{parameters.SuccessFiles} {(parameters.SuccessFiles == 1 ? CoreTerms.Common_Text_File : CoreTerms.Common_Text_Files)} {parameters.Operation.ToLower()} {CoreTerms.LoadResult_Text_WasSuccessful}";

            DisplayLogLink = parameters.ErrorFiles > 0; // display log only when error count > 0

            OpenLog = commandProvider.CreateRelayCommand(_ =>
            {
                // Starts the "excel" executable with the log path wrapped in quotes, so a path
                // containing spaces reaches it as one argument.
                Process.Start("excel", $"\"{parameters.LogFilePath}\"");
            });

            ButtonCommand = commandProvider.CreateRelayCommand(_ =>
            {
                dialogsService.CloseDialog(this);
            });
        }

        #endregion //View model constructors
    }
}

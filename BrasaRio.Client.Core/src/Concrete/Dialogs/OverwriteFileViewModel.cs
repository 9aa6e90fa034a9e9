/*
 * Backs the dialog asking what to do when a file being fetched already exists. It builds the
 * message from the file name and the check-out flag, and offers Save As, Overwrite and Skip. Each
 * command closes the dialog and passes the current ApplyToAll choice to the matching optional
 * callback.
 */
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Models;
using System.Text;
using BrasaRio.Localizations.Properties.Core;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class OverwriteFileViewModel : BaseDialogViewModel
    {
        public string Title { get; }

        public string Text { get; }

        /// <summary>
        /// Has a public setter so the view can bind the checkbox. The commands read it when they
        /// run, so the value at click time is what the callbacks receive.
        /// </summary>
        public bool ApplyToAll { get; set; }

        public bool SaveAsEnabled { get; }

        public ICommand SaveAs { get; }

        public ICommand Overwrite { get; }

        public ICommand Skip { get; }
        public string ApplyToAllDescription { get; } = CoreTerms.OverwriteFile_Text_ApplyAll;

        #region View model constructors

        public OverwriteFileViewModel(IDialogsService dialogsService,
            ICommandProvider commandProvider,
            OverwriteFileParameters parameters)
        {
            Title = CoreTerms.OverwriteFile_Text_FileExists;
            Text = FormMessage(parameters.FileName, parameters.CheckOut);

            // Save As is offered only for downloads. When the file is being checked out,
            // SaveAsEnabled is false and the command's CanExecute keeps it disabled.
            SaveAsEnabled = !parameters.CheckOut;
            SaveAs = commandProvider.CreateRelayCommand(
                o => SaveAsEnabled,
                o =>
                {
                    dialogsService.CloseDialog(this);
                    parameters.SaveAs?.Invoke(ApplyToAll);
                });

            Overwrite = commandProvider.CreateRelayCommand(_ =>
            {
                dialogsService.CloseDialog(this);
                // A null callback is skipped, so that choice then only closes the dialog.
                parameters.Overwrite?.Invoke(ApplyToAll);
            });

            Skip = commandProvider.CreateRelayCommand(_ =>
            {
                dialogsService.CloseDialog(this);
                parameters.SkipDocument?.Invoke(ApplyToAll);
            });
        }

        #endregion //View model constructors

        /// <summary>
        /// Assembles the message line by line, with a line holding only a tab between sections. For
        /// a check-out it has three text sections: exists, replace and not checked out. For a
        /// download it adds a Save As hint after the not-downloaded section.
        /// </summary>
        private string FormMessage(string fileName, bool checkOut)
        {
            var builder = new StringBuilder();
            builder.AppendLine(string.Format(
                CoreTerms.OverwriteFile_Text_FileExistsAppend,
                fileName));

            // The tab-only lines act as spacing between paragraphs of the message.
            builder.AppendLine("\t");
            builder.AppendLine(CoreTerms.OverwriteFile_Text_FileReplace);
            builder.AppendLine("\t");

            builder.AppendLine(checkOut ?
                CoreTerms.OverwriteFile_Text_FileNotBeChekedOut :
                CoreTerms.OverwriteFile_Text_FileNotBeDownload);
            
            builder.AppendLine("\t");

            if (!checkOut)
            {
                builder.AppendLine(
                    CoreTerms.OverwriteFile_Text_FileSaveAs);
                builder.AppendLine("\t");
            }

            return builder.ToString();
        }
    }
}

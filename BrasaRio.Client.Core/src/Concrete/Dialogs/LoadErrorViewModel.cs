/*
 * Backs the dialog shown when loading hits an error and records the user's choice on the
 * parameters object it was given. Each command closes the dialog and sets ContinueLoading and,
 * where relevant, LogErrors. The caller holding the same parameters reads these flags to decide
 * how loading proceeds.
 */
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.DialogsControls;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Core;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class LoadErrorViewModel : BaseDialogViewModel
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public ICommand Cancel { get; set; }
        public ICommand ContinueAndLog { get; set; }
        public ICommand Continue { get; set; }

        #region View model constructors

        public LoadErrorViewModel(IDialogsService dialogsService, ICommandProvider commandProvider, LoadErrorParamerters parameters)
        {
            Title = parameters.Title;
            Text = parameters.Text;

            Cancel = commandProvider.CreateRelayCommand(_ =>
            {
                dialogsService.CloseDialog(this);
                // Cancel only clears ContinueLoading and leaves LogErrors at whatever value it
                // already had.
                parameters.ContinueLoading = false;
            });

            ContinueAndLog = commandProvider.CreateRelayCommand(_ =>
            {
                // ContinueAndLog and Continue differ only in LogErrors. Both set ContinueLoading
                // to true, so loading goes on either way.
                dialogsService.CloseDialog(this);
                parameters.ContinueLoading = true;
                parameters.LogErrors = true;
            });

            Continue = commandProvider.CreateRelayCommand(_ =>
            {
                dialogsService.CloseDialog(this);
                parameters.ContinueLoading = true;
                parameters.LogErrors = false;
            });
        }

        #endregion //View model constructors
    }
}

/*
 * Backs the dialog warning that a file is in use by another application. The constructor fixes the
 * title and the message, which embeds the file name from the parameters. Each of the three
 * commands asks the dialog service to close this dialog and then runs the matching optional
 * callback from the same parameters.
 */
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Core;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class FileInUseWarningViewModel : BaseDialogViewModel
    {
        public string Title { get; }
        public string Text { get; }
        public string ForceActionTitle { get; }
        public bool CanDoForce { get; }

        public ICommand Cancel { get; }
        public ICommand TryAgain { get; }
        public ICommand ForceCheckIn { get; }

        #region View model constructors

        public FileInUseWarningViewModel(
            ICommandProvider commandProvider,
            IDialogsService dialogsService,
            FileInUseParameters parameters)
        {
            Title = CoreTerms.FileInUseWarning_Warning_BrasaRioWarning;
            Text = string.Format(CoreTerms.FileInUseWarning_Text_FileInUseByOtherApp, parameters.FileName);
            ForceActionTitle = parameters.ForceActionTitle;
            // ForceActionTitle and CanDoForce are passed through unchanged, so the caller building
            // the parameters decides whether a force option is offered and what its label says.
            CanDoForce = parameters.CanDoForce;

            Cancel = commandProvider.CreateRelayCommand(_ =>
            { 
                // The close request comes before the callback. A null callback is skipped through
                // ?.Invoke, so that button then only closes the dialog.
                dialogsService.CloseDialog(this);
                parameters.OnCancel?.Invoke();
            });

            TryAgain = commandProvider.CreateRelayCommand(_ =>
            {
                dialogsService.CloseDialog(this);
                parameters.OnTryAgain?.Invoke();
            });

            ForceCheckIn = commandProvider.CreateRelayCommand(_ =>
            {
                dialogsService.CloseDialog(this);
                parameters.OnForceCheckIn?.Invoke();
            });
        }

        #endregion //View model constructors
    }
}

/*
 * Backs a two-button confirmation dialog. It copies the text and both button labels from
 * ConfirmationParameters, and the title too, using "Information" when the title is null or empty.
 * Each button command first asks the dialogs service to close this dialog. It then runs the
 * matching callback, ConfirmCallback for the main button and CancelCallback for the close button,
 * skipping it when it is null.
 */
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Models;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class LogoConfirmationViewModel : BaseDialogViewModel
    {
        public string Title { get; }

        public string Text { get; }

        public string ButtonText { get; }

        public string ButtonCloseText { get; }

        public System.Windows.Input.ICommand ButtonCommand { get; }

        public System.Windows.Input.ICommand ButtonCloseCommand { get; }

        public LogoConfirmationViewModel(ICommandProvider commandProvider, IDialogsService dialogsService, ConfirmationParameters parameters)
        {
            Title = string.IsNullOrEmpty(parameters.Title) ? "Information" : parameters.Title;
            Text = parameters.Text;
            ButtonText = parameters.ButtonText;
            ButtonCloseText = parameters.ButtonCloseText;

            ButtonCloseCommand = commandProvider.CreateRelayCommand(param =>
            {                
                // The close request is issued before the callback, so anything the callback does
                // happens after this dialog has been asked to close.
                dialogsService.CloseDialog(this);
                parameters.CancelCallback?.Invoke();
            });

            ButtonCommand = commandProvider.CreateRelayCommand(param =>
            {                
                dialogsService.CloseDialog(this);
                parameters.ConfirmCallback?.Invoke();
            });
        }
    }
}

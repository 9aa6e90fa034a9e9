/*
 * Backs a single-button information dialog, with the title set to "Information" when the given one
 * is null or empty. The button command asks the dialogs service to close this dialog and then
 * invokes CloseAction if one was supplied.
 */
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Models;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class LogoInformationViewModel : BaseDialogViewModel
    {
        public string Title { get; }

        public string Text { get; }

        public string ButtonText { get; }

        public System.Windows.Input.ICommand ButtonCommand { get; }

        public LogoInformationViewModel(ICommandProvider commandProvider, IDialogsService dialogsService, InformationParameters parameters)
        {
            Title = string.IsNullOrEmpty(parameters.Title) ? "Information" : parameters.Title;
            Text = parameters.Text;
            ButtonText = parameters.ButtonText;

            ButtonCommand = commandProvider.CreateRelayCommand(param =>
            {                
                dialogsService.CloseDialog(this);
                parameters.CloseAction?.Invoke();
            });
        }
    }
}

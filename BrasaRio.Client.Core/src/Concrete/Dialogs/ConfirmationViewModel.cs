/*
 * Backs a yes/no confirmation dialog. The title and button labels fall back to localized defaults
 * when the parameters leave them null or empty. Each button closes the dialog and then runs its
 * optional callback.
 */
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Core;

namespace BrasaRio.Client.Core.Concrete.Dialogs
    {
    public class ConfirmationViewModel : BaseDialogViewModel
        {
        public string Title { get; set; }
        public string Text { get; set; }
        public ICommand No { get; set; }
        public ICommand Yes { get; set; }
        public string YesText { get; }
        public string NoText { get; }

        public ConfirmationViewModel(IDialogsService dialogsService, ICommandProvider commandProvider, ConfirmationParameters parameters)
            {
            // An empty string counts as missing, the same as null, here and for both button
            // labels.
            Title = string.IsNullOrEmpty(parameters.Title) ? CoreTerms.Confirmation_Title_Confirmation : parameters.Title;
            Text = parameters.Text;
            YesText = string.IsNullOrEmpty(parameters.ButtonText) ? CoreTerms.Common_Button_Yes : parameters.ButtonText;
            NoText = string.IsNullOrEmpty(parameters.ButtonCloseText) ? CoreTerms.Common_Button_No : parameters.ButtonCloseText;

            No = commandProvider.CreateRelayCommand(a =>
            {
                // Closes before the callback runs, so a dialog opened by the callback is not
                // stacked on this one; a null callback is skipped.
                dialogsService.CloseDialog(this);
                parameters.CancelCallback?.Invoke();
            });

            Yes = commandProvider.CreateRelayCommand(a =>
            {
                dialogsService.CloseDialog(this);
                parameters.ConfirmCallback?.Invoke();
            });
            }
        }
    }

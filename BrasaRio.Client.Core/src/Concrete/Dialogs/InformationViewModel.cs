/*
 * Backs a one-button information dialog, filling in localized defaults for a missing title or
 * button label. Its single command closes the dialog.
 */
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Core;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class InformationViewModel : BaseDialogViewModel
    {
        public string Title { get; }
        public string Text { get; }
        public string ButtonText { get; }
        public ICommand ButtonCommand { get; }

        #region View model constructors

        public InformationViewModel(ICommandProvider commandProvider, 
                IDialogsService dialogsService,
                InformationParameters parameters)
        {
            // A null or empty Title or ButtonText falls back to the localized default. Text is
            // taken as given, even when empty.
            Title = !string.IsNullOrEmpty(parameters.Title)
                ? parameters.Title : CoreTerms.Information_Text_Information;
            
            Text = parameters.Text;
            
            ButtonText = !string.IsNullOrEmpty(parameters.ButtonText)
                ? parameters.ButtonText : CoreTerms.Common_Button_OK;

            ButtonCommand = commandProvider.CreateRelayCommand(_ => dialogsService.CloseDialog(this));
        }

        #endregion //View model constructors
    }
}

/*
 * Backs the prompt shown when a restore target already exists. It offers Skip, with an
 * apply-to-all flag, or Cancel. Each button invokes the matching optional callback from the
 * parameters and then closes the dialog.
 */
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Core;

namespace BrasaRio.Client.Core.Concrete.Dialogs
    {
    public class CannotRestoreViewModel : BaseDialogViewModel
        {
        public string Title { get; }
        public string Text { get; }
        public string ApplyToAllDescription { get; }
        public bool ApplyToAll { get; set; }
        public ICommand Skip { get; }
        public ICommand Cancel { get; }

        public CannotRestoreViewModel(ICommandProvider commandProvider, IDialogsService dialogsService, CannotRestoreParameters parameters)
            {
            Title = CoreTerms.CannotRestore_Title_DestinationAlreadyExists;
            ApplyToAllDescription = CoreTerms.CannotRestore_Label_ApplyToAll;
            Text = string.Format(CoreTerms.CannotRestore_Message_ObjectAlreadyExists, parameters.Name);

            Skip = commandProvider.CreateRelayCommand(o =>
            {
                    // Passes the checkbox state so the caller can apply the skip to every later
                    // conflict; a null callback is simply not invoked.
                    parameters.OnSkip?.Invoke(ApplyToAll);
                    dialogsService.CloseDialog(this);
                });

            Cancel = commandProvider.CreateRelayCommand(o =>
            {
                    // The callback runs before the dialog closes.
                    parameters.OnCancel?.Invoke();
                    dialogsService.CloseDialog(this);
                });
            }
        }
    }

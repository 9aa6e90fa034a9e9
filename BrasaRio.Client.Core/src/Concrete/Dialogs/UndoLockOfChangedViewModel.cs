/*
 * Backs a dialog that tells the user a document has changes while its lock is being undone, and
 * offers three choices. The title and texts are filled once from localized terms, with the file
 * name placed into the body text. Each command closes the dialog first and then runs the matching
 * optional callback from the parameters. The ApplyToAll flag is passed to the skip and discard
 * callbacks but not to the abandon callback.
 */
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Core;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class UndoLockOfChangedViewModel : BaseDialogViewModel
    {
        public string Title { get; }
        public string Text { get; }

        /// <summary>
        /// Settable so the view can bind it; it is read only when a command runs, so it carries the
        /// user's last choice.
        /// </summary>
        public bool ApplyToAll { get; set; }
        public string ApplyToAllDescription { get; }

        public ICommand AbandonRequest { get; }
        public ICommand SkipDocument { get; }
        public ICommand DiscardChanges { get; }

        public UndoLockOfChangedViewModel(ICommandProvider commandPrrovider, IDialogsService dialogsService, UndoLockOfChangedParameters parameters)
        {
            Title = CoreTerms.UndoLockOfChanged_Title_DocumentChanged;
            Text = string.Format(CoreTerms.UndoLockOfChanged_Text_DocumentChanged, parameters.FileName);
            ApplyToAllDescription = CoreTerms.UndoLockOfChanged_Text_ApplyAll;

            // A null callback is skipped by the null-conditional call, so the command still closes
            // the dialog.
            AbandonRequest = commandPrrovider.CreateRelayCommand(o =>
                                                                 {
                                                                     dialogsService.CloseDialog(this);
                                                                     parameters.AbandonRequest?.Invoke();
                                                                 });
            SkipDocument = commandPrrovider.CreateRelayCommand(o =>
                                                               {
                                                                   dialogsService.CloseDialog(this);
                                                                   parameters.SkipDocument?.Invoke(ApplyToAll);
                                                               });
            DiscardChanges = commandPrrovider.CreateRelayCommand(o =>
                                                                 {
                                                                     dialogsService.CloseDialog(this);
                                                                     // The discard choice is reported through the
                                                                     // UndoCheckout callback, together with the flag.
                                                                     parameters.UndoCheckout?.Invoke(ApplyToAll);
                                                                 });
        }
    }
}

/*
 * Backs a dialog that asks for a URL and passes it to a caller's callback. Save closes the dialog
 * and then hands Url to parameters.OnAdd, but only if Url is non-empty. Cancel closes the dialog
 * and then calls OnCancel. Both callbacks may be null.
 */
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Models;

using System.Windows.Input;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class AddPluginViewModel
        : BaseDialogViewModel
    {
        private string title;
        private string url;

        public string Url
        {
            get
            {
                return url;
            }
            set
            {
                this.url = value;
                ValidateName();
                OnNotifyPropertyChanged("Url");
            }
        }
        
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                this.title = value;
                OnNotifyPropertyChanged("Title");
            }
        }

        public ICommand Cancel { get; set; }

        public ICommand Save { get; set; }

        public AddPluginViewModel(IDialogsService dialogsService, ICommandProvider commandProvider,
            AddPluginParameters parameters)
            : base(commandProvider)
        {
            // The dialog is closed before OnCancel runs; with no OnCancel, closing is the only
            // effect.
            Cancel = commandProvider.CreateRelayCommand(_ =>
                {
                    dialogsService.CloseDialog(this);
                    parameters.OnCancel?.Invoke();
                }
            );

            // Save is enabled only while HasErrors is false. Because the dialog closes before the
            // check, an empty or null Url closes it without calling OnAdd.
            Save = commandProvider.CreateRelayCommand(
                _ => !HasErrors, _ =>
                    {
                        dialogsService.CloseDialog(this);

                        if (ValidateName())
                        {
                            parameters.OnAdd?.Invoke(Url);
                        }
                    }
            );
        }

        /// <summary>
        /// Any non-empty Url passes, including whitespace-only text.
        /// </summary>
        private bool ValidateName()
        {
            if (string.IsNullOrEmpty(Url))
            {
                return false;
            }

            return true;
        }
    }
}

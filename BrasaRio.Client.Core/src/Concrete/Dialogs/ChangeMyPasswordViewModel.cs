/*
 * Backs the change-password dialog. Field setters validate the new and verify passwords by
 * throwing localized exceptions. Save checks the typed current password against the one stored in
 * the saved connection for the current context. If it matches, it changes the password on the
 * server and then in the stored connection, and closes the dialog. Current-password and server
 * failures go into the base class's validation error dictionary and raise ErrorsChanged, so the
 * view shows them against the field.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Core.Concrete.Dialogs
    {
    public class ChangeMyPasswordViewModel : BaseDialogViewModel
        {
        private readonly IDialogsService dialogsService;
        private readonly IContext context;
        private readonly IConnectionsService connectionsService;
        private readonly IClientService clientService;
        private string currentPassword;
        private ObservableCollection<string> serverErrors;
        private string newPassword;
        private string verifyPassword;

        public ObservableCollection<string> ServerErrors
            {
            get { return serverErrors; }
            set
                {
                serverErrors = value;
                OnNotifyPropertyChanged(nameof(ServerErrors));
                }
            }

        public string CurrentPassword
            {
            get { return currentPassword; }
            set
                {
                currentPassword = value;
                OnNotifyPropertyChanged(nameof(CurrentPassword));
                }
            }


        /// <summary>
        /// Errors are signalled by throwing, so the setter that calls this stops before raising
        /// PropertyChanged, although the field is already assigned.
        /// </summary>
        private void ValidateNonEmptyPassword(string password)
            {
            if (string.IsNullOrEmpty(password))
                {
                throw new Exception(CoreTerms.ChangeMyPassword_Message_FieldIsRequired);
                }
            }

        /// <summary>
        /// Compares only when both fields are filled. New "abc" with verify "" passes, and the
        /// mismatch is only reported once verify is typed, from whichever setter runs last.
        /// </summary>
        private void ValidateVerifyPassword()
            {
            if (!string.IsNullOrEmpty(newPassword) && !string.IsNullOrEmpty(verifyPassword) && newPassword != verifyPassword)
                {
                throw new Exception(CoreTerms.ChangeMyPassword_Message_NewPasswordAndVerifyPasswordValues);
                }
            }

        public string NewPassword
            {
            get { return newPassword; }
            set
                {
                newPassword = value;
                // The empty check runs first, so clearing the field reports "required" rather than
                // a mismatch.
                ValidateNonEmptyPassword(value);
                ValidateVerifyPassword();
                OnNotifyPropertyChanged(nameof(NewPassword));
                }
            }

        public string VerifyPassword
            {
            get { return verifyPassword; }
            set
                {
                verifyPassword = value;
                ValidateNonEmptyPassword(value);
                ValidateVerifyPassword();
                OnNotifyPropertyChanged(nameof(VerifyPassword));
                }
            }

        public ICommand Save { get; set; }
        public ICommand Cancel { get; set; }

        public ChangeMyPasswordViewModel(ICommandProvider commandProvider, IClientService clientService, IDialogsService dialogsService, IContext context, IConnectionsService connectionsService)
            {
            this.context = context;
            this.dialogsService = dialogsService;
            this.connectionsService = connectionsService;
            this.clientService = clientService;
            // The Save command awaits the whole update; errors inside it are caught and turned
            // into validation errors.
            Save = commandProvider.CreateRelayCommand(async a => await UpdatePassword());
            Cancel = commandProvider.CreateRelayCommand(a => { dialogsService.CloseDialog(this); });
            }

        /// <summary>
        /// Nothing is sent to the server unless the typed current password matches the stored one.
        /// </summary>
        private async System.Threading.Tasks.Task UpdatePassword()
            {
            if (await ValidateCurrentPassword())
                {
                try
                    {
                    // Resets the server error list before the calls; failures below go to the
                    // validation errors, not to this list.
                    ServerErrors = new ObservableCollection<string>();
                    // The server change comes first and the stored connection password is updated
                    // second, so the saved credential only changes after the server accepts.
                    await clientService.ChangePassword(NewPassword);
                    await connectionsService.UpdatePassword(NewPassword);
                    dialogsService.CloseDialog(this);
                    }
                catch (Exception ex)
                    {
                    // Replaces any earlier NewPassword errors with this single message.
                    _validationErrors["NewPassword"] = new System.Collections.Generic.List<string> { ex.Message };
                    RaiseErrorsChanged(nameof(NewPassword));
                    }
                }
            }

        private async System.Threading.Tasks.Task<bool> ValidateCurrentPassword()
            {
            // The stored connection is looked up by the context's connection name; the typed value
            // is compared exactly, with ordinal string equality.
            var connection = await connectionsService.LoadByName(context.ConnectionName);
            if (connection.Password != currentPassword)
                {
                _validationErrors["CurrentPassword"] = new System.Collections.Generic.List<string> { CoreTerms.ChangeMyPassword_Message_CurrentPasswordIsIncorrect };
                RaiseErrorsChanged(nameof(CurrentPassword));
                return false;
                }
            // A match clears any earlier "incorrect password" error and notifies the view.
            _validationErrors.Remove(nameof(CurrentPassword));
            RaiseErrorsChanged(nameof(CurrentPassword));
            return true;
            }
        }
    }

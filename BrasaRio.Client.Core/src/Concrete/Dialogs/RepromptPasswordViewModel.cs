/*
 * Asks the signed-in user to re-enter their connection password before continuing. OK checks the
 * typed Password against the password stored for the current connection name. On a match it runs
 * the supplied action and closes the dialog. On a mismatch the dialog stays open and a validation
 * error is attached to Password. Logout instead disconnects the client, closes the dialog and
 * announces that the connection is down.
 */
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class RepromptPasswordViewModel : BaseDialogViewModel
    {
        private string password;
        private string textWithName;
        private readonly IContext context;
        private readonly IConnectionsService connectionsService;

        public string Password
        {
            get => password;
            set
            {
                password = value;
                OnNotifyPropertyChanged(nameof(Password));
            }
        }

        public string TextWithName
        {
            get => textWithName;
            set
            {
                textWithName = value;
                OnNotifyPropertyChanged(nameof(TextWithName));
            }
        }

        public ICommand Logout { get; set; }
        public ICommand OK { get; set; }

        public SpinnerViewModel SpinnerModel { get; set; }

        public BlockScreenViewModel BlockScreenModel { get; set; }

        public RepromptPasswordViewModel(IDialogsService dialogsService, ICommandProvider commandProvider, IClientService clientService,
            IContext context, IConnectionsService connectionsService, IMessageHub messageHub, Action parameters, SpinnerViewModel spinnerModel, BlockScreenViewModel blockScreenModel) : base(commandProvider)
        {
            this.context = context;
            this.connectionsService = connectionsService;
            this.SpinnerModel = spinnerModel;
            this.BlockScreenModel = blockScreenModel;
            // The prompt text fills the localized template with context.UserName once, at
            // construction, and is not refreshed later.
            this.TextWithName = string.Format(CoreTerms.RepromptPassword_Text_BrasaRioWillLogOutYou, context.UserName);

            // The order is disconnect, then close, then publish ConnectionChanged with IsConnected
            // false, so listeners react after the client has already disconnected and the dialog
            // is gone.
            Logout = commandProvider.CreateRelayCommand(o =>
            {
                clientService.Disconnect(true);
                dialogsService.CloseDialog(this);
                messageHub.Publish(new ConnectionChanged { IsConnected = false });
            });

            OK = commandProvider.CreateRelayCommand(async o =>
            {
                SpinnerModel.IsBusy = true;
                BlockScreenModel.IsBusy = true;
                try
                {
                    // On success the continuation action runs before the dialog closes, and the
                    // finally block still clears both busy flags after the early return.
                    if (await ValidateCurrentPassword())
                    {
                        parameters?.Invoke();
                        dialogsService.CloseDialog(this);
                        return;
                    }
                }
                finally
                {
                    SpinnerModel.IsBusy = false;
                    BlockScreenModel.IsBusy = false;
                }
            });
        }

        private async Task<bool> ValidateCurrentPassword()
        {
            var connection = await connectionsService.LoadByName(context.ConnectionName);

            // The stored and typed strings must be exactly equal. For example, stored "abc" and
            // typed "abd" records the error list under "Password" and returns false. A later
            // correct entry removes that entry and raises ErrorsChanged again, so the message
            // disappears.
            if (connection.Password != password)
            {
                _validationErrors[nameof(Password)] =
                    new List<string> { CoreTerms.RepromptPassword_Error_IncorrectPassword };
                RaiseErrorsChanged(nameof(Password));
                return false;
            }

            _validationErrors.Remove(nameof(Password));
            RaiseErrorsChanged(nameof(Password));
            return true;
        }
    }
}

/*
 * Links the top bar's connect and disconnect buttons, and connection requests arriving on the
 * message hub, to the connection dialog and a disconnect routine. The constructor builds both
 * commands and four hub subscriptions. The Connect command, a ConnectDisconnect request while
 * disconnected, and New and SilentConnect requests all end in OpenConnection, which opens the
 * connect dialog with an id and an AutoConnect flag. ConnectionChanged messages keep IsConnected
 * current, and paired Disable/Enable requests move a counter that drives IsDisconnectEnabled and
 * the tooltip. DoDisconnect acts only while IsConnected is true, and chooses its path from the
 * client service's own check.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Core.Concrete.Components.TopBar
{
    /// <summary>
    /// Current connection display, places to select a new connection
    /// </summary>
    public class ConnectionPanelViewModel : BaseViewModel
    {

        /// <summary>
        /// Wrapped in Lazy, so the dialog service is created on the first OpenConnection call and
        /// not when this view model is built.
        /// </summary>
        private readonly Lazy<IDialogsService> dialogsService;
        private readonly ConnectionHelper connectionHelper;
        private readonly IClientService clientService;
        private readonly IMessageHub messageHub;
        /// <summary>
        /// Count of outstanding disable requests; the disconnect button is enabled only while it is
        /// zero.
        /// </summary>
        private int disableDisconnectCounter;
        private bool isConnected;
        private string disconnectTooltip;

        public ConnectionPanelViewModel(Lazy<IDialogsService> dialogsService, 
            ICommandProvider commandProvider, 
            ConnectionHelper connectionHelper, 
            IConnectionsService connectionService,
            IClientService clientService, IMessageHub messageHub)
        {
            this.dialogsService = dialogsService;
            this.connectionHelper = connectionHelper;
            this.clientService = clientService;
            this.messageHub = messageHub;
            
            Connect = commandProvider.CreateRelayCommand(async parameters =>
            {
                var id = await connectionService.GetLastConnection(); // May be empty guid, indicating to dialog that there is no last connection
                // Runs only after the awaited lookup, so the dialog always receives the stored
                // last connection id.
                OpenConnection(id);
            });
            Disconnect = commandProvider.CreateRelayCommand(parameters =>
            {
                DoDisconnect();
            });
            var cr = messageHub.Messages<ConnectionChangeRequested>().Subscribe(async e =>
            {
                switch (e.Action)
                {
                    case ConnectionAction.ConnectDisconnect:
                        // The toggle reads IsConnected at the moment the message arrives, which is
                        // the value set by the most recent ConnectionChanged message.
                        if (!IsConnected) OpenConnection(e.ConnectionId);
                        else DoDisconnect();
                        break;
                    case ConnectionAction.New:
                        // Passes a null id, unlike the Connect command, which passes the stored
                        // last connection id.
                        OpenConnection(null);
                        break;
                    case ConnectionAction.SilentConnect:
                        // A missing id becomes Guid.Empty, and the dialog is opened with
                        // AutoConnect set to true.
                        await SilentConnection(e.ConnectionId ?? Guid.Empty);
                        break;
                }
            });
            // Each subscription handle is given to RegisterForDispose, as are the three that
            // follow.
            RegisterForDispose(cr);
            var connected =
                messageHub.Messages<ConnectionChanged>().Subscribe(e => { IsConnected = e.IsConnected; });
            RegisterForDispose(connected);
            // Disable and Enable requests are meant to be paired: two operations that each send
            // Disable raise the counter to 2, and the button stays disabled until both have sent
            // Enable and it is back at 0.
            var disableDisconnect = messageHub.Messages<CommonChangeRequest>()
                .Where(e => e.Action == CommonAction.DisableDisconnectButton)
                .Subscribe(e => DisableDisconnectCounter++);
            RegisterForDispose(disableDisconnect);
            var enableDisconnect = messageHub.Messages<CommonChangeRequest>()
                .Where(e => e.Action == CommonAction.EnableDisconnectButton)
                .Subscribe(e => DisableDisconnectCounter--);
            RegisterForDispose(enableDisconnect);
        }

        /// <summary>
        /// Number of controls/activities are disabling the disconnect button
        /// </summary>
        private int DisableDisconnectCounter
        {
            get => disableDisconnectCounter;
            set
            {
                disableDisconnectCounter = value;
                // Both the enabled flag and the tooltip are recomputed from the count on every
                // change, so they never disagree with each other.
                IsDisconnectEnabled = disableDisconnectCounter == 0;
                DisconnectTooltip = disableDisconnectCounter == 0
                    ? null
                    : "An operation is currently in progress and disconnection is temporarily impossible";
            }
        }

        /// <summary>
        /// Opens the connection
        /// </summary>
        /// <returns></returns>
        private async Task SilentConnection(Guid connectionId)
        {
            // Nothing is awaited here; it opens the same dialog as OpenConnection, with
            // AutoConnect set to true.
            OpenConnection(connectionId, true);
        }

        /// <summary>
        /// The "connect" command
        /// </summary>
        public ICommand Connect { get; }

        /// <summary>
        /// The "disconnect" command
        /// </summary>
        public ICommand Disconnect { get; }

        /// <summary>
        /// Whether we're connected or not
        /// </summary>
        public bool IsConnected
        {
            get => isConnected;
            set
            {
                isConnected = value;
                OnNotifyPropertyChanged(nameof(IsConnected));
            }
        }

        private bool isDisconnectEnabled = true;

        /// <summary>
        /// Whether the disconnect command can be clicked.
        /// This is set to false during uploads.
        /// Disabling controls does NOT disable the command
        /// </summary>
        public bool IsDisconnectEnabled
        {
            get => isDisconnectEnabled;
            set
            {
                isDisconnectEnabled = value;
                OnNotifyPropertyChanged(nameof(IsDisconnectEnabled));
            }
        }

        public string DisconnectTooltip
        {
            get => disconnectTooltip;
            set
            {
                disconnectTooltip = value;
                OnNotifyPropertyChanged(nameof(DisconnectTooltip));
            }
        }

        /// <summary>
        /// Opens the server connection dialog
        /// </summary>
        private void OpenConnection(Guid? id, bool doConnect = false)
        {
            // The dialog receives the id and the AutoConnect flag; this class does not connect
            // directly.
            dialogsService.Value.Open<ConnectionDialogParameters>(
                Models.Dialog.Connect, new ConnectionDialogParameters
                {
                    ConnectionId = id,
                    AutoConnect = doConnect
                });
        }

        /// <summary>
        /// Disconnects the current connection
        /// </summary>
        private async void DoDisconnect()
        {
            // Nothing happens while IsConnected is false.
            if (IsConnected)
            {
                // IsConnected comes from hub messages, while CheckIfConnected asks the client
                // service directly.
                if (await clientService.CheckIfConnected())
                {
                    // This writes IsDisconnectEnabled directly, bypassing the counter, and turns
                    // it back on once Disconnect completes.
                    IsDisconnectEnabled = false;
                    await connectionHelper.Disconnect();
                    IsDisconnectEnabled = true;
                }
                else
                {
                    // When the service reports no live connection, CancelReconnecting is published
                    // first; this class's own subscription has no case for that action, so it
                    // ignores the message.
                    messageHub.Publish(new ConnectionChangeRequested { Action = ConnectionAction.CancelReconnecting });
                    await connectionHelper.DoDisconnect(false);
                }
            }
        }
    }
}

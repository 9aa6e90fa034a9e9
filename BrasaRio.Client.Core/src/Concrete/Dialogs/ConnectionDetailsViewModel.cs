/*
 * Backs the dialog where a saved server connection is created, edited, tested, removed or used to
 * connect. The constructor wires the commands and starts LoadConnections, which either prepares a
 * blank secure connection or selects a saved one, whose CurrentConnection setter loads it into
 * Connection. Save runs SaveConnection: most login types go to DoConnect, which validates, drops
 * any open session, connects and stores the connection. Active Directory and OKTA instead fetch
 * server info and open a browser on an authorization URL, and NavigatedEvent takes the code and
 * state from the redirect and calls DoConnect without validation. tokenSource is shared by
 * Validate, DoConnect and Cancel, so Cancel can stop a test or connect that is under way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Input;
using System.Windows.Navigation;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Preferences;
using BrasaRio.Utils;
using Newtonsoft.Json;
using Serilog;
using ILogger = Serilog.ILogger;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class ConnectionDetailsViewModel : BaseDialogViewModel
    {
        /// <summary>
        /// Ports used while IsDefault is on: the secure one when IsSecure is true, the other one
        /// otherwise.
        /// </summary>
        private const int DefaultSecurePort = 3984;
        private const int DefaultInsecurePort = 3983;
        private readonly ConnectionHelper connectionHelper;
        private readonly IClientService clientService;
        private readonly IContext context;
        private readonly ProgressHelper progressHelper;
        private readonly IConnectionsService connectionService;
        private readonly IPreferencesService preferencesService;
        private readonly IDialogsService dialogsService;
        private readonly ILogger logger;
        private readonly IMessageHub messageHub;
        /// <summary>
        /// Backing object for the properties below that read and write straight through Connection,
        /// so it must be set before they are used; LoadConnections and LoadModelCore set it.
        /// </summary>
        private ConnectionOptions connection;
        /// <summary>
        /// True when the port should follow IsSecure. The Connection setter recomputes it and the
        /// IsDefault property sets it.
        /// </summary>
        private bool isDefault;
        private bool isNewConnection;
        private bool connectionSuccess;
        private bool allowRememberPassword;
        private bool showBrowser;

        /// <summary>
        /// Setting a non-null item starts LoadModel without waiting for it, so Connection is
        /// replaced only when the load finishes, after the notifications below have been raised.
        /// </summary>
        public ListItem CurrentConnection
        {
            get => currentConnection;
            set
            {
                currentConnection = value;

                if (currentConnection != null)
                {
                    LoadModel(currentConnection.Id);
                }

                OnNotifyPropertyChanged();
                OnNotifyPropertyChanged(nameof(ConnectionHost));
                OnNotifyPropertyChanged(nameof(ConnectionName));
                OnNotifyPropertyChanged(nameof(ConnectionPassword));
            }
        }

        public List<ListItem> ConnectionsList
        {
            get => connectionsList;
            set
            {
                connectionsList = value;
                OnNotifyPropertyChanged();
            }
        }

        public ConnectionOptions Connection
        {
            get => connection;
            set
            {
                connection = value;
                // The port counts as default only if it matches the one for the current security
                // mode. For example, IsSecure true with Port 3984 gives true, while Port 4000
                // gives false and ToggleCheck then leaves the port alone.
                isDefault = connection.Port == (connection.IsSecure ? DefaultSecurePort : DefaultInsecurePort);
                ToggleCheck();

                OnNotifyPropertyChanged(nameof(Connection));
                OnNotifyPropertyChanged(nameof(IsDefault));
            }
        }

        private bool isCancelEnabled = true;

        /// <summary>
        /// The background connect task pushes values here. The constructor observes them on the
        /// dispatcher to update isCancelEnabled and refresh the Cancel command.
        /// </summary>
        private readonly Subject<bool> CancelButtonEnableChange = new Subject<bool>();

        private string url;
        private string source;
        /// <summary>
        /// Created by Validate and DoConnect for each test or connect and set back to null
        /// afterwards. Cancel signals it when one is present.
        /// </summary>
        private CancellationTokenSource tokenSource;

        public string Url
        {
            get => url;
            set
            {
                url = value;
                OnNotifyPropertyChanged(nameof(Url));
            }
        }

        public string WebSource
        {
            get => source;
            set
            {
                source = value;
                OnNotifyPropertyChanged(nameof(WebSource));
            }
        }

        public bool ShowBrowser
        {
            get => showBrowser;
            set
            {
                showBrowser = value;
                OnNotifyPropertyChanged(nameof(ShowBrowser));
            }
        }

        /// <summary>
        /// With isDefault on, forces the port to the default for the current mode. For example,
        /// turning IsSecure off moves the port from 3984 to 3983. With isDefault off, the typed
        /// port is kept.
        /// </summary>
        private void ToggleCheck()
        {
            if (isDefault)
            {
                Connection.Port = Connection.IsSecure ? DefaultSecurePort : DefaultInsecurePort;
            }
        }

        public string ConnectionHost
        {
            get => Connection.Host;
            set
            {
                Connection.Host = value;
                OnNotifyPropertyChanged(nameof(ConnectionHost));
            }
        }

        public string ConnectionName
        {
            get => Connection.Name;
            set
            {
                Connection.Name = value;
                OnNotifyPropertyChanged(nameof(ConnectionName));
            }
        }

        public string ConnectionPassword
        {
            get => Connection.Password;
            set
            {
                Connection.Password = value;
                OnNotifyPropertyChanged(nameof(ConnectionPassword));
            }
        }

        public bool IsSecure
        {
            get => Connection.IsSecure;
            set
            {
                Connection.IsSecure = value;
                // Runs after the flag changes, so a default port follows the new mode.
                ToggleCheck();

                OnNotifyPropertyChanged(nameof(IsSecure));
                OnNotifyPropertyChanged(nameof(Connection));
            }
        }

        public bool IsDefault
        {
            get => isDefault;
            set
            {
                isDefault = value;
                // Turning the flag on changes the port at once. Turning it off leaves the current
                // port as it is.
                ToggleCheck();

                OnNotifyPropertyChanged(nameof(IsDefault));
                OnNotifyPropertyChanged(nameof(Connection));
            }
        }

        public bool IsNewConnection
        {
            get => isNewConnection;
            set
            {
                isNewConnection = value;
                OnNotifyPropertyChanged(nameof(IsNewConnection));
            }
        }

        private string title;

        public string Title
        {
            get => title;
            set
            {
                title = value;
                OnNotifyPropertyChanged(nameof(Title));
            }
        }

        public SpinnerViewModel SpinnerDefaultModel { get; }

        public string OneTimeCode
        {
            get => Connection.OneTimeCode;
            set
            {
                Connection.OneTimeCode = value;
                OnNotifyPropertyChanged(nameof(OneTimeCode));
            }
        }

        public bool ConnectionSuccess
        {
            get => connectionSuccess;
            set
            {
                connectionSuccess = value;
                OnNotifyPropertyChanged(nameof(ConnectionSuccess));
            }
        }

        public bool AllowRememberPassword
        {
            get => allowRememberPassword;
            set
            {
                allowRememberPassword = value;
                OnNotifyPropertyChanged(nameof(AllowRememberPassword));
            }
        }

        private ListItem currentConnection;

        private List<ListItem> connectionsList;
        public List<AuthenticationType> Types { get; set; }
        public ICommand ConnectionDetailsClosed { get; }
        public ICommand Save { get; set; }
        public IRelayCommand Cancel { get; set; }
        public ICommand RemoveConnection { get; set; }
        public ICommand TestConnect { get; set; }
        public ICommand TypeSelectionChanged { get; set; }
        public ICommand NavigatedEvent { get; set; }
        public BlockScreenViewModel BlockScreenModel { get; set; }
        public SpinnerViewModel SpinnerModel { get; set; }

        public const string HelpNamespace = "Connection";

        public ConnectionDetailsViewModel(IConnectionsService connectionService,
            ICommandProvider commandProvider, ConnectionHelper connectionHelper,
            IDialogsService dialogsService, IMessageHub messageHub, ConnectionDialogParameters parameters,
            IPreferencesService preferencesService, IClientService clientService,
            BlockScreenViewModel blockScreenModel, SpinnerViewModel spinnerModel,
            SpinnerViewModel spinnerDeafaultModel, IContext context, ILogger logger, ProgressHelper progressHelper,
            HelpHelper helpHelper)
        {
            this.connectionService = connectionService;
            this.dialogsService = dialogsService;
            this.messageHub = messageHub;
            this.preferencesService = preferencesService;
            this.connectionHelper = connectionHelper;
            this.clientService = clientService;
            this.context = context;
            this.logger = logger;
            this.progressHelper = progressHelper;
            this.BlockScreenModel = blockScreenModel;
            this.SpinnerModel = spinnerModel;
            this.SpinnerDefaultModel = spinnerDeafaultModel;

            // Tells other listeners on the message hub that the dialog was closed.
            this.ConnectionDetailsClosed = commandProvider.CreateRelayCommand((a =>
            {
                this.messageHub.Publish(new CommonChangeRequest {Action = CommonAction.ConnectionDetailsClosed});
            }));

            this.Save = commandProvider.CreateRelayCommand((a =>
            {
                // The username is lowercased before saving. A null username stays null.
                this.connection.Username = this.connection.Username?.ToLower();
                this.SaveConnection();
            }));

            // Runs for each page the embedded browser navigates to. The decoded URL's text after
            // its last '?' is parsed as a query string, and the flow continues only if it has a
            // non-empty code. For example, a redirect ending in ?code=abc&state=xyz stores abc as
            // Code and xyz as State on Connection. Pages with no code in their query are ignored,
            // so the browser stays open until the redirect arrives.
            this.NavigatedEvent = commandProvider.CreateRelayCommand(c => { return true; }, async a =>
            {
                Uri uri = new Uri(EncodingHelper.DecodeUrlLikeHttpUtility((a as NavigationEventArgs).Uri.AbsoluteUri));
                string result = HttpUtility
                    .ParseQueryString(uri.AbsoluteUri.Split(new char[] {'?'}).LastOrDefault() ?? "").Get("code");

                if (!string.IsNullOrEmpty(result))
                {
                    // Hides the browser once the authorization code has arrived.
                    ShowBrowser = false;
                    Connection.Code = result.ToString();

                    string state = HttpUtility
                        .ParseQueryString(uri.AbsoluteUri.Split(new char[] {'?'}).LastOrDefault() ?? "")
                        .Get("state");

                    Connection.State = state;
                    // The password is cleared and validation is skipped, because single sign-on
                    // logins authenticate with Code and State rather than a password. Validate
                    // would flag a missing password for Digest.
                    Connection.Password = null;
                    await DoConnect(false);
                }
            });

            // Can execute only while isCancelEnabled is true. Running it signals any pending test
            // or connect and closes the dialog.
            this.Cancel = commandProvider.CreateRelayCommand((a => { return isCancelEnabled; }), (a =>
            {
                tokenSource?.Cancel();
                this.dialogsService.CloseDialog(this);
            }));

            // DoConnect pushes false from a thread-pool task after Connect succeeds.
            // ObserveOnDispatcher moves the update to the UI thread, so Cancel becomes disabled
            // while the connection is being saved.
            this.CancelButtonEnableChange.ObserveOnDispatcher().Subscribe(x =>
            {
                this.isCancelEnabled = x;
                this.Cancel.RaiseCanExecuteChanged();
            });

            // Runs Validate only and neither connects nor saves. It shows the default spinner and
            // block screen, and the finally clears them even if Validate throws.
            this.TestConnect = commandProvider.CreateRelayCommand((async (a) =>
            {
                this.SpinnerDefaultModel.IsBusy = true;
                this.BlockScreenModel.IsBusy = true;
                try
                {
                    bool result = await this.Validate();
                    this.ConnectionSuccess = result;
                }
                finally
                {
                    this.SpinnerDefaultModel.IsBusy = false;
                    this.BlockScreenModel.IsBusy = false;
                }
            }));

            // Help link for this dialog, looked up under HelpNamespace.
            HelpLink = helpHelper.GetHelpLink(HelpNamespace);

            this.RemoveConnection = commandProvider.CreateRelayCommand((a => { Remove(); }));

            this.TypeSelectionChanged = commandProvider.CreateRelayCommand((a => { ChangedType(); }));

            // LoadConnections is async void, so the constructor returns before preferences and the
            // connection list have loaded.
            this.LoadConnections(parameters.ConnectionId, parameters.AutoConnect);

            // The main view reporting that it has started after a successful connect closes the
            // dialog and clears the busy flags. The subscription is disposed along with this view
            // model.
            var sub = messageHub.Messages<MainViewInitialized>().ObserveOnDispatcher().Subscribe(e =>
            {
                this.dialogsService.CloseDialog(this);
                this.SpinnerModel.IsBusy = false;
                this.BlockScreenModel.IsBusy = false;
            });
            RegisterForDispose(sub);
        }

        /// <summary>
        /// Loads the remember-password preference and the saved list, then chooses between a new
        /// and an existing connection. With autoConnect it also saves and connects the chosen
        /// connection without any user action.
        /// </summary>
        private async void LoadConnections(Guid? connectionId, bool autoConnect)
        {
            Preferences preferences = await preferencesService.Load();
            AllowRememberPassword = !preferences.IsDisableRememberPassword;
            ConnectionsList = await connectionService.List();

            if ((connectionId == null) || (ConnectionsList.Count == 0))
            {
                this.Title = CoreTerms.Connection_Title_NewConnection;
                // Connection has to be assigned first, because IsSecure and IsDefault write
                // through it. Traced: a new ConnectionOptions is set, IsSecure true leaves the
                // port unchanged because isDefault is still false, and IsDefault true then sets
                // the port to 3984.
                this.Connection = new ConnectionOptions();
                this.IsSecure = true;
                this.IsDefault = true;
                this.IsNewConnection = true;
            }
            else
            {
                this.Title = CoreTerms.Connection_Title_Connection;
                var conId = connectionId.Value;
                // An id that matches no saved connection falls back to the first item in the list.
                var item = ConnectionsList.FirstOrDefault(c => c.Id == conId) ?? ConnectionsList.FirstOrDefault();
                CurrentConnection = item;

                // Auto-connect calls SaveConnection once the LoadModel started by the
                // CurrentConnection setter has finished, so Connection is the loaded one.
                if (autoConnect && CurrentConnection != null)
                {
                    await loadModelTask;
                    SaveConnection();
                }
            }
        }

        /// <summary>
        /// Removes the selected saved connection by id and closes the dialog. With nothing selected
        /// it does nothing.
        /// </summary>
        private void Remove()
        {
            if (CurrentConnection == null)
            {
                return;
            }

            connectionService.Remove(CurrentConnection.Id);
            dialogsService.CloseDialog(this);
        }

        /// <summary>
        /// Changing the login type clears the fields the new type does not use. Single sign-on
        /// types drop the password, the remember flag, the username and the one-time code. Password
        /// types drop Code and State. Other types keep every field.
        /// </summary>
        private void ChangedType()
        {
            switch (Connection.Type)
            {
                case AuthenticationType.ActiveDirectory:
                case AuthenticationType.OKTA:
                    Connection.Password = string.Empty;
                    Connection.RememberPassword = false;
                    Connection.Username = string.Empty;
                    Connection.OneTimeCode = string.Empty;
                    break;
                case AuthenticationType.Digest:
                case AuthenticationType.MultiFactor:
                    Connection.Code = string.Empty;
                    Connection.State = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// Starts as a completed task, so awaiting it before any load returns at once. Each
        /// LoadModel replaces it, so LoadConnections waits for the latest load.
        /// </summary>
        private Task loadModelTask = Task.CompletedTask;

        /// <summary>
        /// Wrapper for the CurrentConnection setter, which cannot await. It stores the task so
        /// LoadConnections can wait for it.
        /// </summary>
        private async void LoadModel(Guid connectionId)
        {
            loadModelTask = LoadModelCore(connectionId);
            await loadModelTask;
        }

        private async Task LoadModelCore(Guid connectionId)
        {
            var connectionOptions = await connectionService.Load(connectionId);
            // A missing saved connection gives a blank ConnectionOptions, so Connection is never
            // null after a load. Going through the setter also recomputes isDefault from the
            // loaded port.
            Connection = connectionOptions ?? new ConnectionOptions();
        }

        /// <summary>
        /// Shared by the Save command and auto-connect, and it turns the busy flags on first. An
        /// empty name takes the host, so host srv01 with no name is saved as srv01. Active
        /// Directory and OKTA go through the browser flow, and every other type goes straight to
        /// DoConnect.
        /// </summary>
        private async void SaveConnection()
        {
            this.SpinnerModel.IsBusy = true;
            this.BlockScreenModel.IsBusy = true;

            if (string.IsNullOrEmpty(Connection.Name))
            {
                Connection.Name = Connection.Host;
            }

            if (Connection.Type == AuthenticationType.OKTA ||
                Connection.Type == AuthenticationType.ActiveDirectory)
            {
                // Asks the server for its sign-in settings, sending the username inside an XML
                // element. The call is synchronous, and a successful response carries the settings
                // in its adfs part.
                WebServiceResponse result =
                    this.connectionHelper.CallWebService(Connection, "getinfo",
                        $"<username>{connection.Username}</username>");
                // On a usable response the browser is shown. A server error message stops here
                // with a dialog and clears the busy flags. A warning message opens a dialog but
                // does not stop the method, and the dialog's confirm callback hides the browser
                // and clears the flags.
                if ((result != null) && (!result.IsError))
                {
                    this.ShowBrowser = true;

                    if (result.adfs.errormessage != null)
                    {
                        this.dialogsService.Open<ConfirmationParameters>(Dialog.LogoConfirmation,
                            new ConfirmationParameters
                            {
                                ButtonCloseText = "Details",
                                ButtonText = "Ok",
                                Title = "There has been a problem",
                                Text = result.adfs.errormessage,
                                CancelCallback = () =>
                                {
                                    this.dialogsService.Information(new InformationParameters
                                        {Text = result.adfs.errormessage, Title = "Details"});
                                }
                            });
                        this.SpinnerModel.IsBusy = false;
                        this.BlockScreenModel.IsBusy = false;
                        return;
                    }

                    if (result.adfs.warningmessage != null)
                    {
                        this.dialogsService.Open<ConfirmationParameters>(Dialog.LogoConfirmation,
                            new ConfirmationParameters
                            {
                                ButtonCloseText = "Continue",
                                ButtonText = "Cancel",
                                Title = "Warning",
                                Text = result.adfs.warningmessage,
                                ConfirmCallback = () =>
                                {
                                    this.SpinnerModel.IsBusy = false;
                                    this.BlockScreenModel.IsBusy = false;
                                    this.ShowBrowser = false;
                                },
                            });
                    }

                    // Active Directory gets the authority's oauth2 authorize path with client id,
                    // resource, redirect URI and a forced logout. OKTA gets the authority itself
                    // with client id, username, openid scope, redirect URI and a new random GUID
                    // as state. Setting Url loads the page whose redirect NavigatedEvent then
                    // handles.
                    this.Url = Connection.Type == AuthenticationType.ActiveDirectory
                        ? result.adfs.authority + "/oauth2/authorize?response_type=code&client_id=" +
                          result.adfs.clientid +
                          "&resource=" + result.adfs.resource + "&redirect_uri=" + result.adfs.redirectURI +
                          "&prompt=logout"
                        : $"{result.adfs.authority}?client_id={result.adfs.clientid}&username={Connection.Username}&response_type=code&scope=openid&redirect_uri={result.adfs.redirectURI}&state={Guid.NewGuid()}";
                }
                else
                {
                    // Covers both a null response and an error response. The Details callback
                    // shows the response's error message, which is null when there was no
                    // response.
                    this.dialogsService.Open<ConfirmationParameters>(Dialog.LogoConfirmation, new ConfirmationParameters
                    {
                        ButtonCloseText = "Details",
                        ButtonText = "Ok",
                        Title = "There has been a problem",
                        Text = "It is likely that this server does not support OKTA. If you are having a problem with OKTA please notify support",
                        CancelCallback = () =>
                        {
                            this.dialogsService.Information(new InformationParameters
                                {Text = result?.ErrorMessage, Title = "Details"});
                        }
                    });
                    this.SpinnerModel.IsBusy = false;
                    this.BlockScreenModel.IsBusy = false;
                }
            }
            else
            {
                // DoConnect awaits the whole background connect, so clearing tokenSource here
                // happens only after that attempt has finished.
                await DoConnect();
                tokenSource = null;
            }
        }

        /// <summary>
        /// Writes host, port, username and login type to the static Serilog logger rather than the
        /// injected one. The password is not included.
        /// </summary>
        private void ConnectionLog(ConnectionOptions connection)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Connection:");
            sb.AppendLine("Host: " + connection.Host);
            sb.AppendLine($"Port: {connection.Port}");
            sb.AppendLine("Username: " + connection.Username);
            sb.AppendLine($"Authentication type: {connection.Type}");

            string message = sb.ToString();
            Serilog.Log.Logger.Information(message);
        }

        /// <summary>
        /// The single sign-on path passes false to skip validation. On success the busy flags stay
        /// on until the main view reports that it has started. On a failed validation or any error
        /// they are cleared here.
        /// </summary>
        private async Task DoConnect(bool validate = true)
        {
            try
            {
                var result = validate ? await this.Validate() : true;
                // Created after Validate, which clears tokenSource when it finishes, so the
                // connect has its own token.
                tokenSource = new CancellationTokenSource();
                var cancellationToken = tokenSource.Token;
                if (result)
                {
                    await Task.Run(async () =>
                    {
                        IProgress progress = null;
                        try
                        {
                            // An open session is closed first under a two-step progress.
                            // DoDisconnect is blocked on inside the thread-pool task.
                            if (this.context.IsConnected)
                            {
                                progress = this.progressHelper.StartProgress();
                                progress.UpdateTotal(2, "Switching connection", false);
                                this.connectionHelper.DoDisconnect(false).GetAwaiter().GetResult();
                                progress.Step(1, null);
                                // If the user cancels the progress after the disconnect, the new
                                // connection is not attempted and the progress is completed.
                                if (progress.CancellationToken.IsCancellationRequested)
                                {
                                    this.SpinnerModel.IsBusy = false;
                                    this.BlockScreenModel.IsBusy = false;
                                    progress.Complete();
                                    return;
                                }
                            }

                            this.ConnectionLog(this.Connection);

                            await this.connectionHelper.Connect(Connection, cancellationToken);
                            this.CancelButtonEnableChange.OnNext(false);
                            // The id returned by the save is written back, so later name checks
                            // and saves treat this as an existing connection.
                            Connection.Id = await connectionService.Save(Connection);
                            progress?.Complete();
                        }
                        catch (Exception e)
                        {
                            // A failure in disconnect, connect or save is logged with the host and
                            // clears the busy flags. ConnectionChanged with IsConnected false is
                            // published so other views see that there is no connection.
                            this.logger.Error(e, "Error connecting to " + this.Connection.Host);
                            this.SpinnerModel.IsBusy = false;
                            this.BlockScreenModel.IsBusy = false;
                            
                            this.messageHub.Publish(new ConnectionChanged {IsConnected = false});
                        }
                    });
                }
                else
                {
                    this.SpinnerModel.IsBusy = false;
                    this.BlockScreenModel.IsBusy = false;
                }
            }
            catch (Exception)
            {
                // Catches failures from Validate or from starting the task. It only clears the
                // busy flags and logs nothing.
                this.SpinnerModel.IsBusy = false;
                this.BlockScreenModel.IsBusy = false;
            }
        }

        /// <summary>
        /// Checks three rules and runs all of them even when an earlier one fails: a Digest
        /// password, a unique name, and a reachable server. Each rule sets or removes one entry in
        /// _validationErrors and raises ErrorsChanged for its property. The result is the negation
        /// of HasErrors afterwards.
        /// </summary>
        private async Task<bool> Validate()
        {
            // A password is required only for Digest. An empty string counts as missing.
            if (Connection.Type == AuthenticationType.Digest &&
                string.IsNullOrEmpty(Connection.Password))
            {
                this._validationErrors["ConnectionPassword"] = new List<string>
                {
                    CoreTerms.Connection_Message_PasswordIsRequiredForSelectedType
                };
                this.RaiseErrorsChanged("ConnectionPassword");
            }
            else
            {
                this._validationErrors.Remove("ConnectionPassword");
                this.RaiseErrorsChanged("ConnectionPassword");
            }

            // The connection's own id is excluded, so saving an existing connection under its own
            // name passes. A connection named Prod fails if another saved connection is named
            // exactly Prod, because string equality here is case-sensitive.
            if ((await connectionService.List()).Count(c => c.Name == Connection.Name && c.Id != Connection.Id) > 0)
            {
                _validationErrors["ConnectionName"] =
                    new List<string> {CoreTerms.Connection_Message_ConnectionWithSuchNameAlreadyExists};
                RaiseErrorsChanged("ConnectionName");
            }
            else
            {
                this._validationErrors.Remove("ConnectionName");
                this.RaiseErrorsChanged("ConnectionName");
            }

            // The server test gets a fresh token source so Cancel can stop it. The source is
            // dropped once the test returns.
            tokenSource = new CancellationTokenSource();
            var cancellationToken = tokenSource.Token;
            if (!await clientService.TestConnection(Connection, cancellationToken))
            {
                this._validationErrors["ConnectionHost"] = new List<string>
                {
                    CoreTerms.Connection_Message_ConnectionAttemptFailed
                };
                this.RaiseErrorsChanged("ConnectionHost");
            }
            else
            {
                this._validationErrors.Remove("ConnectionHost");
                this.RaiseErrorsChanged("ConnectionHost");
            }

            tokenSource = null;

            return !HasErrors;
        }
    }
}

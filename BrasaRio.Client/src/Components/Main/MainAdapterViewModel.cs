/*
 * Coordinates the main window's connection state, error notifications, taskbar badge and clipboard
 * access by reacting to message-hub events and exposing application-level operations. The
 * constructor wires every subscription. Error messages are logged, network-type failures are
 * checked against the server, and the rest become notifications with repeats suppressed. A
 * disconnect request closes all tabs and starts a loop that retries the connection for about three
 * minutes, then asks the user. The reconnecting and shaded flags share one block-screen model,
 * which stays busy while either flag is set. errorsList and handledExceptions together keep the
 * same notification from being republished within a three-second window.
 */
using BrasaRio.Client.Code;
using BrasaRio.Client.Components.Tab;
using BrasaRio.Client.Controls;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Annotations;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Components.Footer;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Concrete.Components.TopBar;
using BrasaRio.Client.Core.Concrete.Dialogs;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Helpers;
using BrasaRio.Localizations.Properties.Client;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models;
using BrasaRio.WebDavClient.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Reactive.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;
using Clipboard=System.Windows.Clipboard;
using ApplicationCommands = BrasaRio.Client.Core.Models.ApplicationCommands;
using CommandBinding = BrasaRio.Client.Core.Models.CommandBinding;

namespace BrasaRio.Client.Components.Main
{
    /// <summary>
    /// Stores itself in ServiceProviders.Application during construction, so that static slot holds
    /// the most recently constructed instance.
    /// </summary>
    public class MainAdapterViewModel : BaseViewModel, IApplicationService
    {
        /// <summary>
        /// Length of the window during which a shown notification stays in handledExceptions and
        /// errorsList; timers remove it afterwards so it can appear again.
        /// </summary>
        private readonly TimeSpan EXCEPTION_TIMEOUT = new TimeSpan(0, 0, 3);
        /// <summary>
        /// The formats are joined into one comma-separated string, so CheckClipboard does a
        /// substring test: a clipboard format matches if its name occurs anywhere in this text, not
        /// only when it equals one whole entry.
        /// </summary>
        private readonly string supportedFormats = string.Join(",", new[] {"FileGroupDescriptorW", "FileContents", DataFormats.FileDrop, "ServerPaths"});

        /// <summary>
        /// Notifications waiting to be shown. DisplayErrorMessage adds an entry only if no queued
        /// entry has the same title, and a timer removes it three seconds after it is published.
        /// </summary>
        private readonly List<ShowNotificationRequested> errorsList;
        private readonly IConnectionsService connectionService;
        private readonly IMessageHub messageHub;
        private readonly ClipboardHelper clipboardHelper;
        private readonly ConnectionHelper connectionHelper;
        private readonly IDialogsService dialogsService;
        private readonly IFileSystemHelper fileSystemHelper;
        private bool isConnected;
        private bool connectionDetailsOpened;
        private BlockScreenViewModel reconnectingScreenModel;
        private bool isReconnecting;
        private bool isShaded;
        /// <summary>
        /// Starts true. MainViewInitialized hides it, and a ConnectionChanged message reporting a
        /// disconnect shows it again.
        /// </summary>
        private bool isSplashScreenVisible = true;
        /// <summary>
        /// Notifications already published in the current three-second window;
        /// DisplayErrorNotification and HandleLostConnection check it before showing anything.
        /// </summary>
        private readonly List<ShowNotificationRequested> handledExceptions = new List<ShowNotificationRequested>();

        public bool IsSplashScreenVisible
        {
            get
            {
                return isSplashScreenVisible;
            }
            set
            {
                isSplashScreenVisible = value;
                OnNotifyPropertyChanged(nameof(IsSplashScreenVisible));
            }
        }

        public bool IsConnected
        {
            get
            {
                return isConnected;
            }
            set
            {
                isConnected = value;
                OnNotifyPropertyChanged(nameof(IsConnected));
            }
        }

        public bool ConnectionDetailsOpened
        {
            get
            {
                return connectionDetailsOpened;
            }
            set
            {
                connectionDetailsOpened = value;
                OnNotifyPropertyChanged(nameof(ConnectionDetailsOpened));
            }
        }

        /// <summary>
        /// Set once in the constructor from the ShowPluginsPanel app setting; it is false when the
        /// setting is missing or does not parse as a boolean.
        /// </summary>
        [UsedImplicitly]
        public bool DisplayPluginsTab { get; }

        public BlockScreenViewModel ReconnectingScreenModel
        {
            get
            {
                return reconnectingScreenModel;
            }
            set
            {
                reconnectingScreenModel = value;
                OnNotifyPropertyChanged(nameof(ReconnectingScreenModel));
            }
        }

        /// <summary>
        /// Shares ReconnectingScreenModel with IsShaded. Setting true marks the screen busy and
        /// shows the reconnecting label. Clearing removes the label but releases busy only when
        /// IsShaded is also false. ReconnectingScreenModel must already exist, which the
        /// constructor ensures before any subscription can call this setter.
        /// </summary>
        private bool IsReconnecting
        {
            get { return isReconnecting; }
            set
            {
                isReconnecting = value;
                if (isReconnecting)
                {
                    ReconnectingScreenModel.IsBusy = true;
                    ReconnectingScreenModel.LabelText = ClientTerms.MainAdapter_Message_Reconnecting;
                }
                else
                {
                    ReconnectingScreenModel.LabelText = string.Empty;
                    if (!IsShaded)
                    {
                        ReconnectingScreenModel.IsBusy = false;
                    }
                }
            }
        }

        /// <summary>
        /// Marks the screen busy with no label. Clearing it releases busy only if no reconnect is
        /// running. Example: the plugin expander opens during a reconnect, then the reconnect
        /// succeeds; the label is cleared but the screen stays busy until the expander closes.
        /// </summary>
        private bool IsShaded
        {
            get { return isShaded; }
            set
            {
                isShaded = value;
                if (isShaded)
                {
                    ReconnectingScreenModel.IsBusy = true;
                    ReconnectingScreenModel.LabelText = string.Empty;
                }
                else
                {
                    if (!IsReconnecting)
                    {
                        ReconnectingScreenModel.IsBusy = false;
                    }
                }
            }
        }

        /// <summary>
        /// All of the main window's owned windows are copied and searched for an open error dialog.
        /// </summary>
        internal bool HasOpenedErrorDialogs
        {
            get
            {
                // The owned-windows collection belongs to the UI thread. This getter is reached
                // from the error subscription, which is not observed on the dispatcher, so the
                // read is marshalled through Invoke.
                return Application.Current.Dispatcher.Invoke(() =>
                {
                    // With no main window the array has length zero, so the property returns
                    // false.
                    var windows = new Window[Application.Current.MainWindow?.OwnedWindows.Count ?? 0];
                    Application.Current.MainWindow?.OwnedWindows.CopyTo(windows, 0);

                    return windows.Count(w =>
                        w?.DataContext is LogoInformationViewModel ||
                        w?.DataContext is LogoConfirmationViewModel) > 0;
                });
            }
        }

        public ICommand Connect { get; }

        public TopBarViewModel TopBar { get; }

        public FooterViewModel Footer { get; }
        public MainViewModel Main { get; }

        public PluginExpanderViewModel PluginExpander { get; }

        public ObservableCollection<CommandBinding> CommandBindings { get; set; }
        private static readonly SolidColorBrush counterBackgroundBrush =
            new SolidColorBrush(Color.FromRgb(243,83,82));
        private static readonly SolidColorBrush counterTextBrush =
            new SolidColorBrush(Colors.White);
        /// <summary>
        /// Stores the services and publishes this instance and the Autofac context through
        /// ServiceProviders. It then registers the scheme through the clipboard helper and
        /// subscribes to hub messages. ReconnectingScreenModel is created before the subscriptions,
        /// because the IsReconnecting and IsShaded setters dereference it.
        /// </summary>
        public MainAdapterViewModel(IDialogsService dialogsService,
                                    IConnectionsService connectionService,
                                    IClientService clientService,
                                    IMessageHub messageHub,
                                    IContext context,
                                    ClipboardHelper clipboardHelper,
                                    IFileSystemHelper fileSystemHelper,
                                    ConnectionHelper connectionHelper,
                                    MainViewModel main,
                                    TopBarViewModel topBar,
                                    FooterViewModel footer,
                                    ICommandProvider commandProvider,
                                    Autofac.IComponentContext componentContext,
                                    PluginExpanderViewModel pluginExpanderViewModel)
        {
            this.connectionService = connectionService;
            this.dialogsService = dialogsService;
            this.messageHub = messageHub;
            this.clipboardHelper = clipboardHelper;
            this.fileSystemHelper = fileSystemHelper;
            this.connectionHelper = connectionHelper;
            Main = main;
            TopBar = topBar;
            Footer = footer;
            PluginExpander = pluginExpanderViewModel;
            ServiceProviders.Application = this;
            ServiceProviders.Container = componentContext;
            this.clipboardHelper.AssociateBrasaRioScheme();

            errorsList = new List<ShowNotificationRequested>();
            ConnectionDetailsOpened = false;
            ReconnectingScreenModel = new BlockScreenViewModel();

            // TryParse leaves res false when the setting is absent or is not a case-insensitive
            // "true" or "false".
            bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["ShowPluginsPanel"], out var res);
            DisplayPluginsTab = res;

            // Opens the connection dialog preselected with the last used connection id, without
            // auto-connecting.
            Connect = commandProvider.CreateRelayCommand(async parameters =>
            {
                var id = await connectionService.GetLastConnection();
                OpenConnection(id);
            });

            // Messages
            messageHub.Messages<ErrorMessage>()
                      .Subscribe(async e =>
                      {
                          var exceptionToHandle = e.Exception;
                          // Every error is logged before any mapping, including the logout case
                          // that returns early.
                          Serilog.Log.Logger.Error(exceptionToHandle, exceptionToHandle.Message);

                          // A logout skips the notification path entirely and goes to the
                          // lost-connection dialog.
                          if (exceptionToHandle is LogoutException)
                          {
                              HandleLostConnection();
                              return;
                          }

                          // HTTP failures, and failures whose inner exception is a socket or web
                          // error, are wrapped as NetworkException. Both the server check below
                          // and DisplayErrorMessage then treat them as network problems. Example:
                          // an HttpRequestException with an inner SocketException becomes a
                          // NetworkException and shows the network-problem title.
                          if (exceptionToHandle is HttpRequestException ||
                              exceptionToHandle.InnerException is SocketException ||
                              exceptionToHandle.InnerException is WebException)
                          {
                              exceptionToHandle = new NetworkException(exceptionToHandle);
                          }

                          // Handle network error case:
                          // 1. Check if still remains connected
                          // 2. Check if any login errors
                          // 3. Check network connection
                          if (IsConnected)
                          {
                              if (exceptionToHandle is NetworkException ||
                                  exceptionToHandle is ServiceException ||
                                  exceptionToHandle is TimeoutException)
                              {
                                  // While a reconnect loop is running, network failures are
                                  // expected. They are dropped here, so no notification is shown
                                  // and no new ConnectionWasDisconnected request is published.
                                  if (IsReconnecting)
                                  {
                                      return;
                                  }

                                  // A failure alone does not prove the link is gone. Only when the
                                  // server check fails is a ConnectionWasDisconnected published, which closes all
                                  // tabs and starts the retry loop. Otherwise the error falls
                                  // through to a normal notification.
                                  var isConnected = await clientService.CheckIfConnected();

                                  if (!isConnected)
                                  {
                                      messageHub.Publish(new ConnectionChangeRequested
                                      {
                                          Action         = ConnectionAction.ConnectionWasDisconnected,
                                          ConnectionName = context.ConnectionName
                                      });
                                      return;
                                  }
                              }
                          }

                          // Reached when not connected, when the exception is not a network,
                          // service or timeout error, or when the server check still reports a
                          // connection.
                          DisplayErrorMessage(exceptionToHandle);
                      });

            // The subscription is not observed on the dispatcher, so the badge drawing, which
            // creates WPF objects and sets MainWindow state, is invoked on the UI thread.
            messageHub.Messages<FilesIndicatorCounterChanged>()
                      .Subscribe(e =>
                      {
                          Application.Current.Dispatcher.Invoke(() =>
                          {
                              SetTaskBarCounter(e.NumberOfFiles);
                          });
                      });

            // Paste is enabled through CheckPaste and executed by Paste; both delegate to the
            // active tab's list view.
            CommandBindings = new ObservableCollection<CommandBinding>
            {
                new CommandBinding
                {
                    ApplicationCommand = ApplicationCommands.Paste,
                    Command            = commandProvider.CreateRelayCommand(o => CheckPaste(), Paste)
                }
            };

            // Closing the connection details only clears this flag; the shade is removed
            // separately through RemoveShade.
            messageHub.Messages<CommonChangeRequest>()
                .Where(e => e.Action == CommonAction.ConnectionDetailsClosed)
                .Subscribe(e =>
                {
                    ConnectionDetailsOpened = false;
                });

            // Not observed on the dispatcher, so this handler runs on the publishing thread.
            messageHub.Messages<ConnectionChangeRequested>()
                      .Subscribe(async e =>
                      {
                          switch (e.Action)
                          {
                              case ConnectionAction.ConnectionWasDisconnected:
                              {
                                  // When already disconnected, the request is ignored, so no tabs
                                  // are closed and no retry loop starts.
                                  if (IsConnected)
                                  {
                                      // Tabs are closed before the retry loop begins, so nothing
                                      // stays open against the lost connection while retries run.
                                      Main.CloseAllTabs();
                                      await Reconnecting(e.ConnectionName);
                                  }

                                  break;
                              }
                              // Only the flag is cleared. The running loop sees it at its next
                              // condition check and exits, and because the flag is false no retry
                              // dialog opens.
                              case ConnectionAction.CancelReconnecting:
                                  IsReconnecting = false;
                                  break;
                          }
                      });

            messageHub.Messages<ConnectionChanged>()
                      .ObserveOnDispatcher()
                      .Subscribe(e =>
                      {
                          IsConnected = e.IsConnected;

                          // A disconnect brings the splash back and clears IsReconnecting, which
                          // also stops any running retry loop at its next check.
                          if (!IsConnected)
                          {
                              IsSplashScreenVisible = true;
                              IsReconnecting = false;
                          }
                      });

            messageHub.Messages<MainViewInitialized>()
                      .ObserveOnDispatcher()
                      .Subscribe(e =>
                      {
                          IsSplashScreenVisible = false;
                      });

            messageHub.Messages<PluginExpanderChanged>()
                      .Subscribe(e =>
                      {
                          // An open plugin expander shades the window, and closing it unshades it
                          // unless a reconnect keeps the screen busy.
                          IsShaded = e.IsOpened;
                      });
        }

        /// <summary>
        /// Shades the window and marks the details as opened before showing the Connect dialog. The
        /// shade stays until RemoveShade is called. The Connect command uses the default doConnect
        /// of false.
        /// </summary>
        private void OpenConnection(Guid? id, bool doConnect = false)
        {
            IsShaded = true;
            ConnectionDetailsOpened = true;
            dialogsService.Open(Dialog.Connect, new ConnectionDialogParameters
            {
                ConnectionId = id,
                AutoConnect  = doConnect
            });
        }

        /// <summary>
        /// Clears only the shade. If a reconnect is running, the screen stays busy.
        /// </summary>
        public void RemoveShade()
        {
            IsShaded = false;
        }

        private bool CheckPaste()
        {
            // Returns false when no tab adapter is active; the false argument is passed through to
            // the list view's own check.
            return (Main.ActiveItem as TabAdapterViewModel)?.ListView.CheckPaste(false) ?? false;
        }

        private void Paste(object obj)
        {
            (Main.ActiveItem as TabAdapterViewModel)?.ListView.Paste(obj);
        }

        /// <summary>
        /// Draws a red circle with the count as the taskbar overlay, and a count of zero removes
        /// the overlay. Counts 1–9 use radius 16, text x 2 and font 24; counts from 10 use radius
        /// 18 and x -6; counts from 100 also use font 20. Example: 150 passes the first two checks
        /// and is drawn as "150" at radius 18, x -6, font 20.
        /// </summary>
        private void SetTaskBarCounter(int changedDocumentsCount)
        {
            TaskbarItemInfo info;
            if (changedDocumentsCount == 0)
            {
                info = null;
            }
            else
            {
                var ellipseSize = 16;
                var x = 2;
                var fontSize = 24;

                var text = changedDocumentsCount.ToString();

                if (changedDocumentsCount > 9)
                {
                    ellipseSize = 18;
                    x = -6;
                }

                if (changedDocumentsCount > 99)
                {
                    ellipseSize = 18;
                    x = -6;
                    fontSize = 20;
                }

                // The checks are cumulative, so the last match wins. Example: 1500 passes all
                // three and ends with radius 16, x 2, text "?", and font 20 kept from the previous
                // check.
                if (changedDocumentsCount > 999)
                {
                    ellipseSize = 16;
                    x = 2;
                    text = "?";
                }

                var group = new DrawingGroup();
                using (var dc = group.Open())
                {
                    // DrawEllipse takes radii, so the circle is centered at (8, 8) with radius 16
                    // or 18.
                    dc.DrawEllipse(counterBackgroundBrush,
                                   new Pen(counterBackgroundBrush, 1d),
                                   new System.Windows.Point(8, 8),
                                   ellipseSize,
                                   ellipseSize);

                    // Pixels per dip comes from the main window's DPI, so the text scales with
                    // that monitor.
                    dc.DrawText(new FormattedText(text,
                                                  Thread.CurrentThread.CurrentUICulture,
                                                  FlowDirection.LeftToRight,
                                                  new Typeface("Arial"),
                                                  fontSize,
                                                  counterTextBrush,
                                                  VisualTreeHelper.GetDpi(Application.Current.MainWindow).PixelsPerDip),
                                new System.Windows.Point(x, -4));

                    dc.Close();
                }
                var drawing = new DrawingImage(group);
                // Freezing makes the image immutable before it is handed to the taskbar overlay.
                drawing.Freeze();

                info = new TaskbarItemInfo {Overlay = drawing};
            }

            // Without a main window, the drawn badge is discarded.
            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.TaskbarItemInfo = info;
            }
        }

        /// <summary>
        /// Shows the lost-connection confirmation at most once per three-second window, and only
        /// when no logo dialog is already open. OK disconnects directly. Details opens an
        /// information dialog whose close action also disconnects, so both paths end in
        /// DoDisconnect(false).
        /// </summary>
        private void HandleLostConnection()
        {
            var displayLostConection = new ShowNotificationRequested()
            {
                Title = "You have lost your connection."
            };

            // The literal Title is used only as the duplicate-check key against errorsList; the
            // dialog shows the localized ClientTerms title.
            if (errorsList.All(e => e.Title != displayLostConection.Title))
            {
                // The entry is queued only when the dialog shows, and is removed after
                // EXCEPTION_TIMEOUT (3 s). After that, the same error can show again.
                if (!HasOpenedErrorDialogs && !handledExceptions.Contains(displayLostConection))
                {
                    // Adding to both lists blocks a repeat until the timer below removes the
                    // entry.
                    errorsList.Add(displayLostConection);
                    handledExceptions.Add(displayLostConection);

                     Observable.Timer(EXCEPTION_TIMEOUT)
                              .Subscribe(_ =>
                                         {
                                             handledExceptions.Remove(displayLostConection);
                                             errorsList.Remove(displayLostConection);
                                         });
                    
                    dialogsService.Open(Dialog.LogoConfirmation,
                                        new ConfirmationParameters
                                        {
                                            Title = ClientTerms.MainAdapter_Title_YouHaveLost,
                                            Text =
                                                ClientTerms.MainAdapter_Message_YouWillBeReturned,
                                            ButtonText =
                                                ClientTerms.Common_Button_Ok,
                                            ButtonCloseText =
                                                ClientTerms.MainAdapter_Title_Details,
                                            ConfirmCallback = async () => await connectionHelper.DoDisconnect(false),
                                            CancelCallback = () =>
                                            {
                                                dialogsService.Open(Dialog.LogoInformation,
                                                                    new InformationParameters
                                                                    {
                                                                        Title = ClientTerms.MainAdapter_Title_Details,
                                                                        Text =
                                                                            ClientTerms
                                                                                .MainAdapter_Message_TheMostLikelyCausesAre,
                                                                        ButtonText =
                                                                            ClientTerms.Common_Button_Ok,
                                                                        CloseAction = async () => await connectionHelper.DoDisconnect(false)
                                                                    });
                                            }
                                        });
                }
            }
        }

        /// <summary>
        /// Maps the exception type to a localized title and message; the first matching case wins,
        /// and anything unmatched gets the unhandled-error text. An IllegalCharactersException has
        /// its own message formatted into the template. Example: a TimeoutException gets the
        /// timeout title and message.
        /// </summary>
        private void DisplayErrorMessage(Exception exception)
        {
            var displayError = new ShowNotificationRequested
            {
                Type = NotificationType.Error
            };

            switch (exception)
            {
                case NetworkException _:
                    displayError.Title   = ClientTerms.MainAdapter_Title_NetworkProblem;
                    displayError.Message = ClientTerms.MainAdapter_Message_UnableToConnect;
                    break;
                case PathNotFoundException _:
                    displayError.Title   = ClientTerms.MainAdapter_Title_ApplicationError;
                    displayError.Message = ClientTerms.MainAdapter_Message_BrasaRioCannotComplete;
                    break;
                case ServiceException _:
                    displayError.Title   = ClientTerms.MainAdapter_Title_ServiceError;
                    displayError.Message = ClientTerms.MainAdapter_Message_SomethingWentWrong;
                    break;
                case IllegalCharactersException _:
                    displayError.Title   = ClientTerms.MainAdapter_Title_IllegalCharacterError;
                    displayError.Message = string.Format(ClientTerms.MainAdapter_Message_FileContainsControl, exception.Message);
                    break;
                case TimeoutException _:
                    displayError.Title   = ClientTerms.MainAdapter_Title_TimeoutError;
                    displayError.Message = ClientTerms.MainAdapter_Message_BrasaRioHasExperienced;
                    break;
                default:
                    displayError.Title   = ClientTerms.MainAdapter_Title_UnhandledApplicationError;
                    displayError.Message = ClientTerms.MainAdapter_Message_OoppsThereIsSomeError;
                    break;
            }

            // A second error with a title that is already queued is not added, but
            // DisplayErrorNotification still runs.
            if (errorsList.All(e => e.Title != displayError.Title))
            {
                errorsList.Add(displayError);
            }

            DisplayErrorNotification();
        }

        /// <summary>
        /// Publishes only the most recently queued notification, and only if it has not been
        /// published in the current window; both lists drop it three seconds later. Example: two
        /// network errors 1 s apart publish once, because the second shares the title and the
        /// queued first is already handled.
        /// </summary>
        private void DisplayErrorNotification()
        {
            var error = errorsList.LastOrDefault();

            if (error != null && !handledExceptions.Contains(error))
            {
                handledExceptions.Add(error);

                Observable.Timer(EXCEPTION_TIMEOUT)
                          .Subscribe(_ =>
                                     {
                                         handledExceptions.Remove(error);
                                         errorsList.Remove(error);
                                     });

                messageHub.Publish(error);
            }
        }

        #region Public methods

        public void Exit()
        {
            Application.Current.Shutdown();
        }

        public void OpenUrl(Uri url)
        {
            // Only http and https URLs are passed to the shell; any other scheme is ignored.
            if (url.Scheme == Uri.UriSchemeHttps || url.Scheme == Uri.UriSchemeHttp)
            {
                Process.Start(url.ToString());
            }
        }

        public void CopyItemsToClipboard()
        {
            // listView is null when the active item is not a tab adapter, and it is passed on as
            // is.
            var listView = (Main.ActiveItem as TabAdapterViewModel)?.ListView;
            clipboardHelper.CopyItemsToClipboard(listView);
        }

        public void CopyShareLinkToClipboard(string link)
        {
            // Clipboard access must run on an STA thread, so the call is marshalled to the UI
            // dispatcher.
            Application.Current.Dispatcher.Invoke(() =>
            {
                clipboardHelper.CopyShareLink(link);
            });
        }

        public void CopyLinksToClipboard(List<ClipboardItem> links)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                clipboardHelper.CopyLinks(links);
            });
        }

        /// <summary>
        /// Returns true for every extension, whatever is passed.
        /// </summary>
        public bool IsKnowExtension(string extension)
        {
            return true;
        }

        /// <summary>
        /// Starts Explorer with /root set to the helper's ShortPath form of the file, quoted.
        /// </summary>
        public void OpenFile(string file)
        {
            Process.Start("explorer.exe", "/root,\"" + fileSystemHelper.ShortPath(file) + "\"");
        }

        public void OpenFileWith(string file)
        {
            // Runs the same Explorer command as OpenFile.
            Process.Start("explorer.exe", "/root,\"" + fileSystemHelper.ShortPath(file) + "\"");
        }

        /// <summary>
        /// An existing file opens its folder with the file selected, and an existing directory
        /// opens as the root. A path that is neither does nothing.
        /// </summary>
        public void ShowInFolder(string fileOrFolder)
        {
            if (System.IO.File.Exists(fileOrFolder))
            {
                Process.Start("explorer.exe", "/select,\"" + fileSystemHelper.ShortPath(fileOrFolder) + "\"");
            }

            if (Directory.Exists(fileOrFolder))
            {
                Process.Start("explorer.exe", "/root,\"" + fileSystemHelper.ShortPath(fileOrFolder) + "\"");
            }
        }

        public bool CheckClipboard()
        {
            var dataObject = Clipboard.GetDataObject();

            // True when any clipboard format name occurs within supportedFormats; returns false
            // when the clipboard is empty.
            return dataObject != null && dataObject.GetFormats().Any(supportedFormats.Contains);
        }

        /// <summary>
        /// ServerPaths takes precedence over file drops. A MemoryStream payload is decoded as UTF-8
        /// lines, a List&lt;DavPath&gt; is converted with ToString, and any other payload is
        /// returned as List&lt;string&gt;, or null if it is not one. Without ServerPaths, the file
        /// drop list is returned, and Outlook file names are the fallback when that throws. Returns
        /// null when the clipboard is empty.
        /// </summary>
        public List<string> GetClipboardFileNames()
        {
            var dataObject = Clipboard.GetDataObject();

            if (dataObject != null)
            {
                if (dataObject.GetFormats().Contains("ServerPaths"))
                {
                    var response = dataObject.GetData("ServerPaths");
                    if (response is MemoryStream stream)
                    {
                        // The body returns on its first pass, so the stream is read once. Example:
                        // the bytes of "a\r\nb\r\n" give ["a", "b"] on Windows, since empty
                        // entries are dropped.
                        while (stream.CanRead)
                        {
                            var data = new byte[stream.Length];
                            stream.Read(data, 0, (int)stream.Length);
                            return new UTF8Encoding().GetString(data)
                                                     .Split(new[] {Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries)
                                                     .ToList();
                        }
                    }
                    if (response is List<DavPath> davResult)
                    {
                        return davResult.Select(i => i.ToString()).ToList();
                    }

                    return response as List<string>;
                }

                try
                {
                    return  System.Windows.Clipboard.GetFileDropList().Cast<string>().ToList();
                }
                catch (Exception)
                {
                    // When the drop-list read throws, the data is read through the Outlook
                    // wrapper.
                    var outlookDataObject = new Helpers.DragDropFrameworkData.OutlookDataObject(dataObject);

                    return outlookDataObject.GetFileNames();
                }
            }

            return null;
        }

        /// <summary>
        /// Reads FileContents through the Outlook wrapper and returns its streams only when the
        /// data is a MemoryStream array; in every other case it returns null.
        /// </summary>
        public List<MemoryStream> GetClipboardFiles()
        {
            var dataObject = System.Windows.Clipboard.GetDataObject();

            if (dataObject != null)
            {
                var outlookDataObject = new Helpers.DragDropFrameworkData.OutlookDataObject(dataObject);
                var dataFormat        = outlookDataObject.GetData("FileContents");

                if (dataFormat is MemoryStream[] result)
                {
                    return result.ToList();
                }
            }

            return null;
        }

        public Stream GetResourceStream(string imageName)
        {
            var assembly = Assembly.GetAssembly(GetType());

            // imageName must be the full manifest resource name in this class's assembly;
            // GetManifestResourceStream returns null when no resource has that name.
            return assembly.GetManifestResourceStream(imageName);
        }

        public void RemoveTabShade()
        {
            // Asks tab components to drop their shade; this instance does not change its own shade
            // state.
            messageHub.Publish(new TabChangeRequest
            {
                Action = TabAction.RemoveShadeTabRequested
            });
        }

        public async Task Reconnecting(string connectionName)
        {
            // This guard keeps a second ConnectionWasDisconnected request from starting a parallel retry loop
            // while one is running.
            if (IsReconnecting)
            {
                return;
            }

            // The flag is set before the loop, because the loop runs only while the flag is true.
            IsReconnecting = true;

            // The plugin expander is closed before the retry loop starts.
            PluginExpander.Close();
            await PeriodReconnecting(connectionName);
        }

        private async Task PeriodReconnecting(string connectionName)
        {
            var startReconnecting = DateTime.Now;
            var success = false;

            // Retries at most once a second for about three minutes, and stops early once
            // IsReconnecting is cleared, for example by a CancelReconnecting message. The wait
            // between attempts is awaited, so the UI thread stays free.
            while ((DateTime.Now - startReconnecting).TotalMinutes < 3 && IsReconnecting)
            {
                try
                {
                    var connection = await connectionService.LoadByName(connectionName);

                    // If the saved connection can no longer be found by name, retrying stops; with
                    // the flag cleared, no retry dialog opens afterwards.
                    if (connection == null)
                    {
                        IsReconnecting = false;
                        break;
                    }

                    // Each attempt gets its own token source.
                    var source = new CancellationTokenSource();
                    var token  = source.Token;

                    // The connect runs on the thread pool. Any exception it throws reaches the
                    // catch below and counts as a failed attempt.
                    await Task.Run(async () => await connectionHelper.Connect(connection, token));

                    // The flag is cleared on the UI thread because its setter updates the bound
                    // block-screen model.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        IsReconnecting = false;
                        success        = true;
                    });

                    break;
                }
                catch
                {
                    success = false;
                }

                // Only failed attempts reach this delay, since success breaks out of the loop.
                await Task.Delay(1000);
            }

            // The dialog opens only when the time ran out while a reconnect was still wanted.
            // Retry runs another full loop, and Exit clears the flag and disconnects.
            if (IsReconnecting && !success)
            {
                dialogsService.Open(Dialog.Confirmation,
                                    new ConfirmationParameters
                                    {
                                        Title = ClientTerms.MainAdapter_Title_ConnectionLost,
                                        ButtonText = ClientTerms.MainAdapter_Button_ReTry,
                                        ButtonCloseText = ClientTerms.MainAdapter_Button_Exit,
                                        Text = ClientTerms.MainAdapter_Message_YourCnnectionHasBeenLost,
                                        ConfirmCallback = async () => await PeriodReconnecting(connectionName),
                                        CancelCallback = async () =>
                                        {
                                            IsReconnecting = false;
                                            await connectionHelper.DoDisconnect(false);
                                        }
                                    });
            }
        }

        #endregion
    }
}

/*
 * Keeps one running copy of the client per Windows user and forwards links from later launches to
 * it. The first copy stores a user-specific pipe name in the registry and listens on that named
 * pipe. A later copy reads the name, connects, writes its first command-line argument and shuts
 * down. The listener acts on each link according to the link's server, the connection state and
 * the OpenLinkInNewTab preference, which is loaded at construction and reloaded on each
 * preferences-change message.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reactive.Linq;
using System.Security.Principal;
using System.Windows;
using Autofac;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using BrasaRio.WebDavClient.Models;
using Microsoft.Win32;
using Serilog;
using Task = System.Threading.Tasks.Task;

namespace BrasaRio.Client.Helpers
{
    public class SingleInstanceHelper
    {
        private const string UserRoot = "HKEY_CURRENT_USER";
        private const string Subkey = "BrasaRio";
        private const string KeyName = UserRoot + "\\" + Subkey;

        private readonly Lazy<IDialogsService> dialogsService;
        private readonly IMessageHub messageHub;
        private readonly IContext context;
        private readonly ConnectionHelper connectionHelper;
        private readonly LinkParserHelper linkParserHelper;
        private readonly IPreferencesService preferencesService;
        private readonly ILifetimeScope scope;

        /// <summary>
        /// Stays false until the first LoadPreferences call finishes, so a link arriving earlier
        /// opens in the active tab.
        /// </summary>
        public bool OpenLinkInNewTab { get; set; }
        public SingleInstanceHelper(Lazy<IDialogsService> dialogsService,
                                         IMessageHub messageHub,
                                         IContext context,
                                         ConnectionHelper connectionHelper,
                                         LinkParserHelper linkParserHelper,
                                         IPreferencesService preferencesService,
                                     ILifetimeScope scope)
        {
            this.dialogsService = dialogsService;
            this.messageHub = messageHub;
            this.context = context;
            this.connectionHelper = connectionHelper;
            this.linkParserHelper = linkParserHelper;
            this.preferencesService = preferencesService;
            this.scope = scope;

            Task.Run(async () => { await LoadPreferences(); });

            messageHub.Messages<CommonChangeRequest>()
                .Where(m => m.Action == CommonAction.PreferencesChangeRequested).Subscribe(async (e) =>
                {
                    await LoadPreferences();
                });
        }

        public void VerifySingleInstance(string[] eArgs)
        {
            // An empty or missing value means no copy has registered a pipe, so this copy becomes
            // the listener. A stale name takes the connect path and falls back to listening once
            // the connect fails.
            var registerPipeId = GetFromRegister();
            if (string.IsNullOrEmpty(registerPipeId))
            {
                CreateServerPipe();
                return;
            }

            try
            {
                using var pipeClient = new NamedPipeClientStream(".", registerPipeId,
                   PipeDirection.Out, PipeOptions.None,
                   TokenImpersonationLevel.Identification);
                // Waits at most 1000 ms for the listening copy. A timeout or any other failure
                // here or in NotifyMainInstance sends control to the catch below.
                pipeClient.Connect(1000);
                NotifyMainInstance(pipeClient, eArgs);
            }
            catch (Exception)
            {
                try
                {
                    // Creating the server throws IOException while another copy owns a pipe of
                    // this name, because the stream allows a single server instance by default.
                    CreateServerPipe();
                }
                catch (IOException e)
                {
                    // The pipe is still owned by a running copy, so this copy does not start.
                    Log.Logger.Error(e, "PIPE EXCEPTION");
                    Application.Current.Shutdown();
                }
            }
        }

        /// <summary>
        /// Runs on a background thread and serves one client at a time without end. It waits for a
        /// connection, reads until the sender closes the pipe, acts on the link, then calls
        /// Disconnect so the same server stream can accept the next client.
        /// </summary>
        private async void ServerCallBack(NamedPipeServerStream pipeServer)
        {
            while (true)
            {
                pipeServer.WaitForConnection();
                var sr = new StreamReader(pipeServer);
                var link = sr.ReadToEnd();

                // A link that yields no connection id is ignored, and the pipe is just
                // disconnected.
                var connectionId = await linkParserHelper.ConnectionFromLink(link);
                if (connectionId != null)
                {
                    // For a link to a server other than the current context's, the link is stored
                    // in Bootstrapper.StartUpArg and a silent connect to the parsed connection is
                    // requested. When already connected, the user is asked first.
                    if (linkParserHelper.GetStartUpServer(link) != context.ServerName)
                    {
                        Bootstrapper.StartUpArg = link;

                        if (context.IsConnected)
                        {
                            // Only the cancel callback acts: it disconnects and then requests a
                            // silent connect. The confirm callback leaves the current session
                            // untouched.
                            dialogsService.Value.Confirmation(new ConfirmationParameters
                            {
                                Title = "Launch Services for GURL",
                                Text =
                                    "The link you have clicked means you need to be logged out of this BrasaRio server and logged into a different server.",
                                ButtonCloseText = "It’s OK log me out",
                                ButtonText = "I’m busy don’t log me out",
                                CancelCallback = async () =>
                                {
                                    await connectionHelper.Disconnect();
                                    messageHub.Publish(new ConnectionChangeRequested()
                                    {
                                        Action = ConnectionAction.SilentConnect,
                                        ConnectionId = connectionId.Value
                                    });
                                },
                                ConfirmCallback = () => { }
                            });
                        }else
                            messageHub.Publish(new ConnectionChangeRequested()
                            {
                                Action = ConnectionAction.SilentConnect,
                                ConnectionId = connectionId.Value
                            });
                    }
                    else
                    {
                        // Same server: the link's path is checked and, if it verifies, opened
                        // either in a new tab or in the active tab. With no active tab and new-tab
                        // mode off, nothing is opened.
                        var startUpPath = await linkParserHelper.GetStartUpPath(link);
                        if (await linkParserHelper.VerifyPath(startUpPath))
                        {
                            var isAdminFolder = await linkParserHelper.IsPathAdminFolder(startUpPath);
                            var tabsService = scope.Resolve<ITabsService>();

                            if (OpenLinkInNewTab)
                                Application.Current.Dispatcher.Invoke(delegate
                                {
                                    ShowWindow();
                                    messageHub.Publish(new OpenTabRequested()
                                    {
                                        Path = startUpPath,
                                        Name = startUpPath,
                                        IsAdmin = isAdminFolder,
                                        Action = OpenTabAction.OpenLink
                                    });
                                });
                            else if (tabsService.ActiveTabId != null)
                                Application.Current.Dispatcher.Invoke(delegate
                                {
                                    ShowWindow();
                                    messageHub.Publish(new ShowFolderRequested()
                                    {
                                        TabId = tabsService.ActiveTabId.Value,
                                        Folder = new ObjectDescriptor() { Path = new DavPath(startUpPath) },
                                        IsAdmin = isAdminFolder,
                                        Action = OpenTabAction.OpenLink
                                    });
                                });
                        }
                    }
                }

                pipeServer.Disconnect();
            }
        }

        private void ShowWindow()
        {
            var currentWindow = Application.Current.MainWindow;
            if (currentWindow != null)
            {
                if (currentWindow.WindowState == WindowState.Minimized)
                    currentWindow.WindowState = WindowState.Normal;
                currentWindow.Activate();
            }
        }

        private void CreateServerPipe()
        {
            var serverId =
                $"BrasaRio_{WindowsIdentity.GetCurrent().Name}";

            WriteToRegister(serverId);

            var pipeServer =
                                     new NamedPipeServerStream(serverId, PipeDirection.In);
            // BeginInvoke starts ServerCallBack without waiting and with an empty completion
            // callback, so this method returns while the listener keeps running.
            new System.Action<NamedPipeServerStream>(ServerCallBack)
                .BeginInvoke(pipeServer, ar => { }, null);
        }


        private async Task LoadPreferences()
        {
            OpenLinkInNewTab = (await preferencesService.Load()).OpenLinkInNewTab;
        }

        private static void WriteToRegister(string pipeId)
        {
            Registry.SetValue(KeyName, "PipeId", pipeId);
        }

        private static string GetFromRegister()
        {
            // Returns the empty-string default when the value is absent and null when the key
            // itself does not exist; both count as unregistered.
            return (string) Registry.GetValue(KeyName, "PipeId", "");
        }
        private void NotifyMainInstance(NamedPipeClientStream pipeClient, string[] eArgs)
        {
            try
            {
                // AutoFlush pushes each write into the pipe, and WaitForPipeDrain then blocks
                // until the listener has read everything. Only then does the writer close the
                // pipe, which lets the listener's ReadToEnd complete.
                using (var sw = new StreamWriter(pipeClient))
                {
                    sw.AutoFlush = true;
                    // Only the first argument is sent; with no arguments nothing is written and
                    // the listener receives an empty string.
                    if (eArgs.Length > 0)
                        sw.WriteLine(eArgs[0]);
                    pipeClient.WaitForPipeDrain();
                }

                pipeClient.Close();
            }
            catch (IOException e)
            {
                Log.Logger.Error(e, "PIPE EXCEPTION");
                // The exception is logged and rethrown to VerifySingleInstance, but the finally
                // block below shuts this copy down in either case.
                throw;
            }
            finally
            {
                Application.Current.Shutdown();
            }
        }
    }
}

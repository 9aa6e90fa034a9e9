/*
 * Connects the client to a WebDAV server, keeps it in sync and disconnects it, on top of the
 * shared WebDavHelper. Connect runs DoConnect, which replaces any existing session, checks the
 * server options and stores user information. It then awaits the image and meta-tag folder sync
 * and raises a private event that syncs the remaining folders in the background. TestConnection
 * and CheckIfConnected only probe the server and report failure as false. ChangePassword and
 * Disconnect reuse the same connect and disconnect steps. With the remove-local-versions
 * preference set, Connect and a logging-out Disconnect first clear read-only local files for
 * objects checked out to the current user.
 */
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Concrete.Internal;
using BrasaRio.Services.Concrete.Internal.Tags;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Concrete.Messages;
using BrasaRio.Services.Models;
using BrasaRio.WebDavClient.Abstracts;
using BrasaRio.WebDavClient.Exceptions;
using BrasaRio.WebDavClient.Models;
using BrasaRio.WebDavClient.Models.Options;
using Serilog;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using BrasaRio.WebDavClient.Models.ErrorCodes;

namespace BrasaRio.Services.Concrete
{
    public class ClientService : BaseService, IClientService
    {
        private const string ScopePrefix = nameof(ClientService) + ".{0}";

        /// <summary>
        /// Holds the live client and connection state. All connect, sync and logout calls here go
        /// through it, so it is shared with any other service holding the same instance.
        /// </summary>
        private readonly WebDavHelper webDavHelper;

        private readonly IClientFactory factory;
        private readonly IContext context;
        private readonly IConnectionHelper connectionHelper;
        private readonly PreferencesHelper preferencesHelper;
        private readonly IFileSystemHelper fileSystemHelper;
        private readonly SearchHelper searchHelper;
        private readonly INotificationHelper notificationHelper;
        private readonly TagHelper tagHelper;
        private readonly UiPreferencesHelper uiPreferencesHelper;
        private readonly IMessageHub messageHub;

        public ClientService(IContext context, ILogger logger, WebDavHelper webDavHelper, IClientFactory factory, PreferencesHelper preferencesHelper, IFileSystemHelper fileSystemHelper, SearchHelper searchHelper, IConnectionHelper connectionHelper, INotificationHelper notificationHelper, TagHelper tagHelper, UiPreferencesHelper uiPreferencesHelper, IMessageHub messageHub) : base(context, logger)
        {
            this.factory = factory;

            this.webDavHelper = webDavHelper;

            this.context = context;
            this.connectionHelper = connectionHelper;
            this.preferencesHelper = preferencesHelper;
            this.fileSystemHelper = fileSystemHelper;
            this.searchHelper = searchHelper;
            this.notificationHelper = notificationHelper;
            this.tagHelper = tagHelper;
            this.uiPreferencesHelper = uiPreferencesHelper;
            this.messageHub = messageHub;

            // Subscribed once per instance. Task.Run is not awaited, so the raising call returns
            // at once, and errors from DoSyncRemaining never reach the connect caller.
            SyncRequestEvent += (_, args) =>
            {
                Task.Run(async () =>
                {
                    await DoSyncRemaining(args.Token);
                });
            };
        }

        /// <summary>
        /// Raised only from DoConnect after the required folders are synced, so the remaining
        /// folders start downloading in the background.
        /// </summary>
        private event SyncRequestEventHandler SyncRequestEvent;

        private delegate void SyncRequestEventHandler(object sender, SyncRequestEventArgs a);

        private class SyncRequestEventArgs : EventArgs
        {
            public CancellationToken Token { get; }

            public SyncRequestEventArgs(CancellationToken token)
            {
                Token = token;
            }
        }



        /// <summary>
        /// Builds a separate client from the factory and leaves the current session alone. Any
        /// exception, including cancellation, becomes false.
        /// </summary>
        public async Task<bool> TestConnection(ConnectionOptions options, CancellationToken cancellationToken)
        {
            try
            {
                var connectionOptions = ConstructConnectionOptions(options);
                return (await factory.Create(connectionOptions).Options(cancellationToken, options.OneTimeCode)).Success;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A server logout is turned into LogoutException so callers can tell it apart from plain
        /// unreachability, which returns false.
        /// </summary>
        public async Task<bool> CheckIfConnected()
        {
            try
            {
                return (await webDavHelper.Client.Options()).Success;
            }
            catch (ServerLogoutException)
            {
                throw new LogoutException();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Changing password on server side
        /// </summary>
        /// <param name="newPassword"></param>
        /// <returns></returns>
        public async Task ChangePassword(string newPassword)
        {
            // Starts from the stored options of the current connection. These are the options used
            // to reconnect once the new password is set.
            var newOptions = await connectionHelper.GetConnectionByName(context.ConnectionName);
            var optionsResult = await webDavHelper.Client.Options();
            var options = optionsResult;

            // Regex.IsMatch succeeds if the pattern matches anywhere in the password, so only the
            // server's own anchors make it a full-string rule.
            if (options.PasswordRegex != null && !Regex.IsMatch(newPassword, options.PasswordRegex))
            {
                throw new ValidationException(options.PasswordRegexWarning ?? ("New password doesn't match password rule:" + options.PasswordRegex));
            }

            var users = await webDavHelper.Client.UsersAndGroups();
            // The lookup compares logins to the user name reported by the server, not the one
            // typed in the stored options.
            var user = users.Users.FirstOrDefault(u => u.Login == options.UserName);

            // If the user is not in the server's list, no server-side change is made, yet the
            // reconnect below still uses the new password.
            if (user != null)
            {
                user.Password = newPassword;
                await webDavHelper.Client.ModifyUser(options.UserName, user);
            }

            newOptions.Password = newPassword;
            // The session of the old password is dropped without a logout, then the client
            // reconnects with the new password; no sync is run and this step cannot be cancelled.
            await Disconnect(false);
            await DoConnect(newOptions, false, new CancellationToken());
        }

        /// <summary>
        /// Every cancellation check returns without throwing. A cancel after webDavHelper.Connect
        /// leaves a client that has no connection information set.
        /// </summary>
        private async Task DoConnect(ConnectionOptions options, bool doSync, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            { return; }

            // Any open session is first ended with a full logout, which also runs the read-only
            // file cleanup when that preference is on.
            if (webDavHelper.IsConnected)
            { await Disconnect(); }

            try
            {
                if (cancellationToken.IsCancellationRequested)
                { return; }

                // Tags from the previous connection are cleared before the new client exists.
                tagHelper.CleanTagRepository();
                var connectionOptions = ConstructConnectionOptions(options);
                var preferences = await preferencesHelper.Load();

                if (cancellationToken.IsCancellationRequested)
                { return; }

                webDavHelper.Connect(connectionOptions, preferences.Logging);

                if (cancellationToken.IsCancellationRequested)
                { return; }

                // The one-time code is sent with the options request. A failed result throws
                // ServiceException below, which is logged to the console by the catch and
                // rethrown.
                var optionsResult = await webDavHelper.Client.Options(cancellationToken, options.OneTimeCode);

                if (cancellationToken.IsCancellationRequested)
                { return; }

                var result = optionsResult;
                if (result.Success)
                {
                    // The server-reported user name wins over the typed one when it is present, so
                    // the lookup and connection info match the server's view.
                    var username = !string.IsNullOrEmpty(result.UserName) ? result.UserName : options.Username;
                    var users = await webDavHelper.Client.UsersAndGroups();
                    var userInformation = users.Users.FirstOrDefault(u => u.Login == username);

                    if (cancellationToken.IsCancellationRequested)
                    { return; }

                    // Runs before any sync. DoSyncRemaining reads webDavHelper.UserName to pick
                    // the user's view folder.
                    webDavHelper.SetConnectionInformation(userInformation, result, options);
                    if (doSync)
                    {
                        // Images and meta tags are awaited before Connect returns. Templates,
                        // views, reports, user views and plugins are left to the event handler.
                        await DoSyncRequired(cancellationToken);

                        SyncRequestEvent?.Invoke(this, new SyncRequestEventArgs(cancellationToken));
                    }

                    // Each server message is shown once, according to its type. Types outside the
                    // three handled cases are skipped.
                    if (result.ServerMessages?.Count > 0)
                    {
                        foreach (var serverMessage in result.ServerMessages)
                        {
                            switch (serverMessage.Type)
                            {
                                case MessageType.General:
                                    notificationHelper.ShowGeneralMessage(serverMessage.Body, serverMessage.Title);
                                    break;
                                case MessageType.Warning:
                                    notificationHelper.ShowWarning(serverMessage.Body, serverMessage.Title);
                                    break;
                                case MessageType.Critical:
                                    notificationHelper.ShowError(serverMessage.Body, serverMessage.Title);
                                    break;
                            }
                        }
                    }

                }
                else
                { throw new ServiceException("Failed on getting options from the server", ServiceExceptionKind.Error); }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
        }

        /// <summary>
        /// Both folders sync at the same time. Task.WhenAll waits for both and then rethrows a
        /// failure from either one.
        /// </summary>
        private async Task DoSyncRequired(CancellationToken cancellationToken)
        {
            List<Task> tasks = new List<Task>
            {
                webDavHelper.SyncFolder(ObjectDescriptors.Images, cancellationToken),
                webDavHelper.SyncFolder(ObjectDescriptors.MetaTags, cancellationToken)
            };

            await Task.WhenAll(tasks);
        }

        private async Task DoSyncRemaining(CancellationToken cancellationToken)
        {
            List<Task> tasks = new List<Task>();
            tasks.Add(webDavHelper.SyncFolder(ObjectDescriptors.Templates, cancellationToken));
            tasks.Add(webDavHelper.SyncFolder(ObjectDescriptors.Views, cancellationToken));
            tasks.Add(webDavHelper.SyncFolder(ObjectDescriptors.Reports, cancellationToken));
            // Uses the user name set by SetConnectionInformation during the same DoConnect call.
            tasks.Add(webDavHelper.SyncFolder(ObjectDescriptors.UserViews(webDavHelper.UserName), cancellationToken));
            tasks.Add(SyncPluginsFolder(cancellationToken));
            await Task.WhenAll(tasks);
        }

        /// <summary>
        /// Keeps the local AddIns.store file through a plugin folder sync. It is copied to a temp
        /// folder first and copied back afterwards, so the sync cannot replace it.
        /// </summary>
        private async Task SyncPluginsFolder(CancellationToken cancellationToken)
        {
            var localPlugins =fileSystemHelper.LocalName(ObjectDescriptors.Plugins);
            var pluginsPath = Path.Combine(localPlugins, "AddIns.store");
            var tempPath = Path.Combine(fileSystemHelper.ConnectionDataFolder, "Plugins\\Temp", "AddIns.store");
            var exists = false;
            // If the backup copy fails, for example because the Plugins\Temp folder is missing,
            // exists stays false. The store is then neither restored nor the temp file deleted.
            if (File.Exists(pluginsPath))
            {
                try
                {
                    File.Copy(pluginsPath, tempPath, true);
                    exists = true;
                }
                catch (Exception)
                {
                    // ignored
                }
            }

            await webDavHelper.SyncFolder(ObjectDescriptors.Plugins, cancellationToken);
            if (exists)
            {
                try
                {
                    // The restore overwrites whatever the sync wrote. A failure here leaves the
                    // synced version and may leave the temp copy in place.
                    File.Copy(tempPath, pluginsPath, true);
                    File.Delete(tempPath);
                }
                catch (Exception)
                {
                    // ignored
                }
            }

            // PluginsSyncFinished is published only when the sync was not cancelled.
            if (cancellationToken.IsCancellationRequested)
            { return; }
            messageHub.Publish(new PluginsSyncFinished());
        }

        /// <summary>
        /// Uses the same token for connecting, for the required sync and for the background sync
        /// started by the event.
        /// </summary>
        public async Task Connect(ConnectionOptions options, CancellationToken cancellationToken)
        {
            await DoConnect(options, true, cancellationToken);

            if (cancellationToken.IsCancellationRequested)
            { return; }

            var preferences = await preferencesHelper.Load();

            // The checked-out objects are looked up only after a successful connect, because the
            // search needs the live session.
            if (preferences.IsRemoveLocalVersions)
            {
                if (cancellationToken.IsCancellationRequested)
                { return; }

                var checkoutObjects = await searchHelper.GetCheckoutToMeObjects();

                if (cancellationToken.IsCancellationRequested)
                { return; }

                var uiPreferences = await uiPreferencesHelper.Load();
                // Passes the checked-out objects and the paths still waiting for their first
                // check-in to the file system helper.
                fileSystemHelper.RemoveReadonlyFiles(checkoutObjects, uiPreferences.AwaitingFirstCheckInPaths);
            }
        }

        /// <summary>
        /// Maps the service options onto digest connection options. OneTimeCode fills Totp, and the
        /// tracing flag comes from the given options, not from the logging type in IContext.
        /// </summary>
        private IConnectionOptions ConstructConnectionOptions(ConnectionOptions options)
        {
            var connectionOptions = new DigestConnectionOptions
            {
                Host = options.Host,
                UseSecureConnection = options.IsSecure,
                Password = options.Password,
                Code = options.Code,
                State = options.State,
                Port = options.Port,
                Totp = options.OneTimeCode,
                UserName = options.Username,
                TimeoutSeconds = options.TimeoutSeconds,
                EnableTracing = options.IsTracingEnabled
            };
            return connectionOptions;
        }

        

        /// <summary>
        /// With logoutNeeded false, it skips the file cleanup and the server logout and only drops
        /// the local session, as ChangePassword does.
        /// </summary>
        public async Task Disconnect(bool logoutNeeded = true)
        {
            try
            {
                if (logoutNeeded)
                {
                    var preferences = await preferencesHelper.Load();
                    if (preferences.IsRemoveLocalVersions)
                    {
                        var checkoutObjects = await searchHelper.GetCheckoutToMeObjects();
                        var uiPreferences = await uiPreferencesHelper.Load();
                        fileSystemHelper.RemoveReadonlyFiles(checkoutObjects, uiPreferences.AwaitingFirstCheckInPaths);
                    }

                    await webDavHelper.Client.Logout();
                }

                // logoutNeeded is always true unless Disconnect() is used from outside the library
            }
            finally
            {
                // Runs even when loading preferences, searching or logging out throws, so the
                // local session is always cleared; the exception still reaches the caller.
                webDavHelper.Disconnect();
            }
        }

    }
}

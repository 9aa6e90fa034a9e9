/*
 * Loads System.AddIn plugins when a PluginsSyncFinished message arrives and unloads them all when
 * the connection drops, publishing loading and PluginsLoaded messages around each step. Loading
 * rebuilds the pipeline store when its files are missing and refreshes the server plugin folder's
 * store when a content hash changes. It then activates every enabled add-in with full trust and
 * turns each add-in's display flags into settings, toolbar buttons and menu items. The lookup
 * methods read the shared activePlugins dictionary only while pluginsLoaded is true, which is set
 * after the display elements exist and cleared first on disconnect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using BrasaRio.Client.Controls;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Client;
using BrasaRio.Pipeline.HostViews;
using BrasaRio.Pipeline.HostViews.Display;
using BrasaRio.Pipeline.HostViews.Extensions;
using BrasaRio.Pipeline.HostViews.PluginResults;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Concrete.Messages;
using Serilog;
using Constants = BrasaRio.Services.Constants.ObjectDescriptors;

namespace BrasaRio.Client.Plugins
{
    public class PluginManager : IPluginManager
    {
        private readonly PluginExpanderViewModel pluginExpander;
        private readonly PluginApi pluginApi;
        private readonly ProgressHelper progressHelper;
        private readonly IPluginPreferencesService pluginPreferences;
        private readonly IFileSystemHelper fileSystemHelper;
        private readonly IPluginService pluginService;
        private readonly ILogger logger;
        private readonly IUiPreferencesService uiPreferencesService;
        /// <summary>
        /// Goes true only after activation and display elements are complete, and false at the
        /// start of a disconnect, so the lookups below never see a half-built set.
        /// </summary>
        private bool pluginsLoaded;
        /// <summary>
        /// Activated plugin views keyed by the add-in's assembly name. This is null before the
        /// first sync and after a disconnect.
        /// </summary>
        private Dictionary<AssemblyName, IPluginHostView> activePlugins;
        /// <summary>
        /// Names of every add-in found during activation, enabled or not. An add-in whose
        /// activation threw is not included.
        /// </summary>
        private List<AssemblyName> plugins;

        public List<ILazySettingsOption> PluginsSettings { get; private set; }

        public List<IPluginCommand> PluginsToolbarButtons { get; private set; }

        public List<MenuItem> PluginsMainMenuItems { get; private set; }

        public List<MenuItem> PluginsContextMenuItems { get; private set; }


        /// <summary>
        /// Returns the first active plugin of the given type, or null when none matches or loading
        /// has not finished.
        /// </summary>
        public IPluginHostView FindPlugin(PluginType type)
        {
            if (!pluginsLoaded)
            {
                return null;
            }

            return activePlugins?.Values.FirstOrDefault(x => x.Type == type);
        }

        /// <summary>
        /// Picks the first active plugin whose Extension implements T. Before loading finishes, or
        /// when no plugin matches, the result is default(T).
        /// </summary>
        public T FindPluginExtension<T>() where T : IExtension
        {
            if (!pluginsLoaded)
            {
                return default(T);
            }

            return (T)activePlugins?.Values.FirstOrDefault(plugin => plugin.Extension is T)?.Extension;
        }

        /// <summary>
        /// The returned command uses the plugin's CanRun and Run as its object[] delegates, so
        /// ExecutePlugin reaches the plugin directly.
        /// </summary>
        public IPluginCommand FindPluginCommand(PluginType type)
        {
            var plugin = !pluginsLoaded ? null : activePlugins?.Values.FirstOrDefault(x => x.Type == type);

            if (plugin == null)
            {
                return null;
            }

            return new PluginCommand(plugin.CanRun, plugin.Run);
        }

        /// <summary>
        /// Hands out the live list itself, not a copy. It is null before loading and after a
        /// disconnect.
        /// </summary>
        public List<AssemblyName> PluginAssemblies()
        {
            return plugins;
        }

        public PluginManager(
            PluginExpanderViewModel pluginExpander, 
            PluginApi pluginApi, 
            IMessageHub messageHub, 
            ProgressHelper progressHelper, 
            IPluginPreferencesService pluginPreferences, 
            IFileSystemHelper fileSystemHelper, 
            IPluginService pluginService, 
            ILogger logger,
            IUiPreferencesService uiPreferencesService)
        {
            this.pluginExpander = pluginExpander;
            this.pluginApi = pluginApi;
            this.progressHelper = progressHelper;
            this.pluginPreferences = pluginPreferences;
            this.fileSystemHelper = fileSystemHelper;
            this.pluginService = pluginService;
            this.logger = logger;
            this.uiPreferencesService = uiPreferencesService;

            // The steps run in order: folder, started message, activation, finished message, then
            // display elements. Only the PluginsLoaded message tells listeners that lookups will
            // answer.
            messageHub.Messages<PluginsSyncFinished>().Subscribe(async (x) =>
            {
                CreatePluginsFolder();
                messageHub.Publish(new CommonChangeRequest(CommonAction.PluginsLoadingStarted));
                await ActivatePlugins();
                messageHub.Publish(new CommonChangeRequest(CommonAction.PluginsLoadingFinished));

                // activePlugins can be null here if a disconnect cleared it while activation was
                // awaited. In that case no display elements are built and pluginsLoaded stays
                // false.
                if (activePlugins == null)
                {
                    return;
                }

                CreateDisplayElements();
                pluginsLoaded = true;
                messageHub.Publish(new PluginsLoaded(pluginsLoaded));
            });

            // Only disconnections are handled. The flag is cleared and announced before any plugin
            // is unloaded.
            messageHub.Messages<ConnectionChanged>().Where(x => x.IsConnected == false).Subscribe(x =>
            {
                pluginsLoaded = false;
                messageHub.Publish(new PluginsLoaded(pluginsLoaded));
                var unloadFailedPlugins = new List<string>();

                if (activePlugins != null)
                {
                    foreach (var plugin in activePlugins.Values)
                    {
                        try
                        {
                            UnloadPlugin(plugin);
                        }
                        catch (CannotUnloadAppDomainException)
                        {
                            unloadFailedPlugins.Add(plugin.Name);
                        }
                        catch (Exception e)
                        {
                            logger.Error(e, "Error unloading plugin " + plugin.Name);
                            unloadFailedPlugins.Add(plugin.Name);
                        }
                    }
                }

                // The notification lists the failed names joined with commas, for example "A, B",
                // after a localized prefix.
                if (unloadFailedPlugins.Any())
                {
                    messageHub.Publish(new ShowNotificationRequested
                    {
                        Type = NotificationType.General,
                        Title = ClientTerms.ExtensionManager_Title_ExtensionManager,
                        Message = ClientTerms.PluginManager_FiledToUnload + ": " + string.Join(", ", unloadFailedPlugins)
                    });
                }

                // All state is dropped even when some unloads failed. A later sync rebuilds
                // everything from scratch.
                activePlugins = null;
                PluginsSettings = null;
                PluginsToolbarButtons = null;
                PluginsMainMenuItems = null;
                PluginsContextMenuItems = null;
                plugins = null;
                pluginExpander.Close();
            });
        }

        /// <summary>
        /// Lets the plugin clean up through its own Unload before its add-in controller shuts it
        /// down. Exceptions from either step pass to the caller.
        /// </summary>
        private void UnloadPlugin(IPluginHostView plugin)
        {
            plugin.Unload();
            var addInController = System.AddIn.Hosting.AddInController.GetAddInController(plugin);
            addInController.Shutdown();
        }

        /// <summary>
        /// Makes sure a hidden "Plugins" folder exists under the connection data folder. The Hidden
        /// flag is also added to a folder that already existed without it.
        /// </summary>
        private void CreatePluginsFolder()
        {
            var pluginsFolderPath = Path.Combine(fileSystemHelper.ConnectionDataFolder, "Plugins");

            if (!Directory.Exists(pluginsFolderPath))
            {
                Directory.CreateDirectory(pluginsFolderPath);
            }

            var dirInfo = new DirectoryInfo(pluginsFolderPath);

            if ((dirInfo.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
            {
                dirInfo.Attributes |= FileAttributes.Hidden;
            }
        }

        private async Task ActivatePlugins()
        {
            activePlugins = new Dictionary<AssemblyName, IPluginHostView>();
            // Keeps a reference to the dictionary this call fills. The check at the end can then
            // tell whether activePlugins was replaced or nulled, for example by the disconnect
            // handler, while this method was awaiting.
            var loadingPlugins = activePlugins;
            PluginsSettings = new List<ILazySettingsOption>();
            PluginsToolbarButtons = new List<IPluginCommand>();
            PluginsMainMenuItems = new List<MenuItem>();
            PluginsContextMenuItems = new List<MenuItem>();
            plugins = new List<AssemblyName>();
            var executingAssembly = Assembly.GetExecutingAssembly();
            var clientLocation = executingAssembly.Location;
            var pipelinePath = Path.Combine(Path.GetDirectoryName(clientLocation), "Pipeline");

            // The pipeline store is rebuilt only when either store file is missing. Otherwise the
            // existing store is reused.
            if (!File.Exists(Path.Combine(pipelinePath, "AddIns", "AddIns.store")) || !File.Exists(Path.Combine(pipelinePath, "PipelineSegments.store")))
            {
                System.AddIn.Hosting.AddInStore.Update(pipelinePath);
            }

            var addInFolderPaths = new List<string>();
            var serverPluginsPath = fileSystemHelper.LocalName(Constants.Plugins);

            if (Directory.Exists(serverPluginsPath))
            {
                // The server folder's add-in store is rebuilt only when its content hash changed
                // or its store file is absent. The folder is searched either way.
                if (await NeedToUpdateServerPlugins(serverPluginsPath))
                {
                    System.AddIn.Hosting.AddInStore.UpdateAddIns(serverPluginsPath);
                }

                addInFolderPaths.Add(serverPluginsPath);
            }

            // The search covers add-ins under the pipeline folder plus the server plugin folder
            // when that folder exists.
            foreach (System.AddIn.Hosting.AddInToken token in System.AddIn.Hosting.AddInStore.FindAddIns(typeof(IPluginHostView), pipelinePath, addInFolderPaths.ToArray()))
            {
                try
                {
                    // Disabled add-ins are not activated, but they still reach the plugins list
                    // below.
                    if (pluginService.IsPluginEnabled(token.AssemblyName))
                    {
                        var pluginHostView = token.Activate<IPluginHostView>(System.AddIn.Hosting.AddInSecurityLevel.FullTrust);
                        pluginHostView.Initialize(new IdentityPluginApi(pluginPreferences, fileSystemHelper, pluginApi, token.AddInFullName));
                        loadingPlugins.Add(token.AssemblyName, pluginHostView);
                    }

                    // This line is reached only if the steps above did not throw. A failing add-in
                    // is logged and skipped, and the loop goes on.
                    plugins.Add(token.AssemblyName);
                }
                catch (Exception e)
                {
                    logger.Error(e, "Error loading or activating plugin " + token.AddInFullName);
                }
            }

            // If the shared dictionary no longer refers to this call's dictionary, the plugins
            // just activated are unloaded instead of being left running untracked.
            if (activePlugins != loadingPlugins)
            {
                foreach (var plugin in loadingPlugins.Values)
                {
                    try
                    {
                        UnloadPlugin(plugin);
                    }
                    catch (Exception e)
                    {
                        logger.Error(e, "Error unloading plugin " + plugin.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Reports whether the add-in store of the given folder must be rebuilt, and records the
        /// new hash whenever it answers true.
        /// </summary>
        private async Task<bool> NeedToUpdateServerPlugins(string path)
        {
            var allFileNames = fileSystemHelper.ListFiles(path);
            var combinedBytes = new List<byte>();
            string currentHash;

            using (var md5 = MD5.Create())
            {
                foreach (var fileName in allFileNames)
                {
                    // The comparison uses the file name only and ignores case. AddIns.store is
                    // excluded because UpdateAddIns writes it into this folder, so it would
                    // otherwise change the hash.
                    if (string.Compare(Path.GetFileName(fileName), "plugin_config.xml", StringComparison.OrdinalIgnoreCase) != 0 &&
                        string.Compare(Path.GetFileName(fileName), "AddIns.store", StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                        {
                            combinedBytes.AddRange(md5.ComputeHash(stream));
                        }
                    }
                }

                // The 16-byte MD5 digests of the files are concatenated in listing order and
                // hashed again. Three files give 48 bytes, which hash to one digest formatted as
                // 16 hex pairs joined by dashes. A change in file order therefore changes the
                // hash.
                currentHash = BitConverter.ToString(md5.ComputeHash(combinedBytes.ToArray()));
            }

            // If the store file is missing, a rebuild is forced even when the hash matches the
            // saved one.
            if (File.Exists(Path.Combine(path, "AddIns.store")))
            {
                var uiPreferences = await uiPreferencesService.Load();

                if (string.Compare(currentHash, uiPreferences.ServerPluginsHash, StringComparison.InvariantCulture) == 0)
                {
                    return false;
                }
            }

            // The hash is saved before the caller rebuilds the store. The next start then compares
            // against this content.
            await uiPreferencesService.SaveServerPluginsHash(currentHash);

            return true;
        }

        /// <summary>
        /// Each display flag is checked separately, so one plugin can add a settings entry, a
        /// toolbar button and both kinds of menu item.
        /// </summary>
        private void CreateDisplayElements()
        {
            if (activePlugins == null)
            {
                return;
            }

            foreach (var plugin in activePlugins)
            {
                var pluginHostView = plugin.Value;

                if (pluginHostView.DisplayOptions.HasFlag(DisplayOptions.Settings))
                {
                    var settingsOption = (ISettingsOption)pluginHostView.FindDisplayOption(DisplayOptions.Settings);
                    PluginsSettings.Add(new ExtensionSettingsModel(settingsOption));
                }

                if (pluginHostView.DisplayOptions.HasFlag(DisplayOptions.Toolbar))
                {
                    var toolbarOption = (IToolbarOption)pluginHostView.FindDisplayOption(DisplayOptions.Toolbar);

                    // The toolbar button ignores its parameter when checking CanRun. A missing
                    // icon file leaves IconPath null.
                    PluginsToolbarButtons.Add(new IconPluginCommand(toolbarOption.Id, o => pluginHostView.CanRun(), CreateRunPluginAction(pluginHostView))
                    {
                        Content = toolbarOption.ButtonText,
                        IconPath = File.Exists(toolbarOption.IconPath) ? toolbarOption.IconPath : null,
                        Tooltip = toolbarOption.Tooltip,
                        PluginAssembly = plugin.Key
                    });
                }

                if (pluginHostView.DisplayOptions.HasFlag(DisplayOptions.MainMenu))
                {
                    var mainMenuOption = (IMainMenuOption)pluginHostView.FindDisplayOption(DisplayOptions.MainMenu);
                    PluginsMainMenuItems.Add(CreateMenuItem(pluginHostView, mainMenuOption.MainMenuText));
                }

                if (pluginHostView.DisplayOptions.HasFlag(DisplayOptions.ContextMenu))
                {
                    var contextMenuOption = (IContextMenuOption)pluginHostView.FindDisplayOption(DisplayOptions.ContextMenu);
                    PluginsContextMenuItems.Add(CreateMenuItem(pluginHostView, contextMenuOption.ContextMenuText));
                }
            }
        }

        /// <summary>
        /// UI plugins that have a panel option open it in the side expander. Every other plugin is
        /// run in the background with a progress indicator.
        /// </summary>
        private Action<object> CreateRunPluginAction(IPluginHostView plugin)
        {
            if (plugin.Type == PluginType.UI && plugin.DisplayOptions.HasFlag(DisplayOptions.Panel))
            {
                var panel = (IPanelOption)plugin.FindDisplayOption(DisplayOptions.Panel);

                if (panel != null)
                {
                    return async x =>
                    {
                        pluginExpander.Open(panel.DesiredWidth);
                        // Yields to the dispatcher after opening the expander, so queued work such
                        // as layout can run before the panel content is shown.
                        await Dispatcher.Yield();
                        pluginExpander.ShowPanel(panel.GetPanel());
                    };
                }
            }

            // The returned action does not wait for the plugin. Run executes on the thread pool,
            // any exception is logged instead of thrown, and the progress indicator is completed
            // in every case.
            return x => Application.Current.Dispatcher.Invoke(async () =>
            {
                var progress = progressHelper.StartProgress();
                progress.Step(plugin.Name + " plugin is runnng");
                try
                {
                    var runPluginTask = Task.Run(() => plugin.Run());
                    await Task.WhenAll(runPluginTask);
                }
                catch (Exception e)
                {
                    logger.Error(e, "Error running plugin " + plugin.Name);
                }
                finally
                {
                    progress.Complete();
                }
            });
        }

        /// <summary>
        /// Uses the object-based PluginCommand constructor. The plugin-level delegates stay unset,
        /// so ExecutePlugin on these menu commands returns null.
        /// </summary>
        private MenuItem CreateMenuItem(IPluginHostView plugin, string menuItemText)
        {
            var command = new PluginCommand(o => plugin.CanRun(), CreateRunPluginAction(plugin));

            return new MenuItem
            {
                Action = command,
                Name = menuItemText
            };
        }
    }
}

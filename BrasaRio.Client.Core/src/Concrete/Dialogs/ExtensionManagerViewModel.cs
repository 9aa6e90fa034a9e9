/*
 * Backs a dialog that lists the installed plugins and lets the user switch them on or off, change
 * per-group access, and add, update or uninstall them. The constructor starts LoadPluginsInfo on a
 * thread-pool task. That method builds a private list of PluginModel objects; only non-permanent
 * plugins get a latest version and group permissions. It then raises the private Loaded event,
 * whose handler copies the list into the bound PluginsList. Save writes the changed permissions
 * and then the changed enabled flags, shows a notice if either produced a service call, and closes
 * the dialog. Long operations are wrapped in BeginAction and EndAction, which toggle the button
 * spinner and hide the dialog contents.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Core.Models.Plugins;
using BrasaRio.Localizations.Properties.Client;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class ExtensionManagerViewModel : BaseDialogViewModel
    {
        private readonly IPluginManager pluginManager;
        private readonly IPluginService pluginService;
        private readonly IPermissionsService permissionsService;
        private readonly IDialogsService dialogsService;
        /// <summary>
        /// Label of the synthetic "all groups" row placed first in each plugin's permission list.
        /// The row's change handler and SavePermissions recognise it only by comparing against this
        /// name.
        /// </summary>
        private readonly string AllGroupsName = $"<{ClientTerms.ExtensionManager_ComboBox_AllGroups}>";
        /// <summary>
        /// Filled by LoadPluginsInfo; it reaches the UI only when the Loaded handler copies it into
        /// PluginsList.
        /// </summary>
        private List<PluginModel> plugins;
        private ObservableCollection<PluginModel> pluginsList;
        private bool hideDialogContents;
        /// <summary>
        /// Starts true so the empty-list state is not shown while loading; the PluginsList setter
        /// recomputes it.
        /// </summary>
        private bool hasInstalledExtensions = true;

        public ICommand Add { get; }
        public ICommand Save { get; }
        public ICommand Cancel { get; }
        public ICommand UpdatePlugin { get; }
        public ICommand UninstallPlugin { get; }
        public SpinnerViewModel BlockingProgressModel { get; set; }
        public SpinnerViewModel SpinnerButtonModel { get; set; }

        public bool HasInstalledExtensions
        {
            get => hasInstalledExtensions;
            set
            {
                hasInstalledExtensions = value;
                OnNotifyPropertyChanged(nameof(HasInstalledExtensions));
            }
        }

        public ObservableCollection<PluginModel> PluginsList
        {
            get => pluginsList;
            set
            {
                pluginsList = value;
                OnNotifyPropertyChanged(nameof(PluginsList));
                // Null or an empty collection gives false.
                HasInstalledExtensions = value != null && value.Any();
            }
        }

        public bool HideDialogContents
        {
            get => hideDialogContents;
            set
            {
                hideDialogContents = value;
                OnNotifyPropertyChanged(nameof(HideDialogContents));
            }
        }

        /// <summary>
        /// Private event with a single subscriber, the lambda added in the constructor. It is
        /// raised once, from the finally block in LoadPluginsInfo.
        /// </summary>
        private event EventHandler Loaded;

        public ExtensionManagerViewModel(IPluginManager pluginManager,
            IPluginService pluginService, 
            IPermissionsService permissionsService, 
            IDialogsService dialogsService, 
            ICommandProvider commandProvider,
            SpinnerViewModel blockingProgressModel,
            SpinnerViewModel spinnerButtonModel)
        {
            this.pluginManager = pluginManager;
            this.pluginService = pluginService;
            this.permissionsService = permissionsService;
            this.dialogsService = dialogsService;
            BlockingProgressModel = blockingProgressModel;
            SpinnerButtonModel = spinnerButtonModel;
            // Subscribed before the load task starts, so the event cannot be raised before a
            // handler exists.
            Loaded += (sender, args) =>
            {
                BlockingProgressModel.IsBusy = true;
                // Takes a copy of the private list. Because Loaded is raised from a finally block,
                // a load that fails partway still shows the plugins gathered before the failure.
                PluginsList = new ObservableCollection<PluginModel>(plugins);
                BlockingProgressModel.IsBusy = false;
            };
            // The task is not awaited or stored. An exception from loading stays inside the task,
            // but the finally block in LoadPluginsInfo still publishes the partial list.
            Task.Run(async () => { await LoadPluginsInfo(); });
            
            Add = commandProvider.CreateRelayCommand(a =>
            {
                var parameters = new AddPluginParameters
                {
                    OnAdd = async (url) =>
                    {
                        BeginAction();
                        var isSucceed = await pluginService.AddPlugin(url);
                        EndAction();
                        if (isSucceed)
                        {
                            dialogsService.Information(new InformationParameters
                            {
                                Title = CoreTerms.Information_Text_Information,
                                Text = string.Format(ClientTerms.ExtensionManager_Message_ApplyChanges)
                            });
                        }
                        else
                        {
                            dialogsService.Information(new InformationParameters
                            {
                                Title = CoreTerms.Information_Text_Information,
                                Text = string.Format(ClientTerms.ExtensionManager_Message_ApplyChanges)
                            });
                        }
                    }
                };
                dialogsService.Open(Models.Dialog.AddPlugin, parameters);
            });
            
            Cancel = commandProvider.CreateRelayCommand(a => { dialogsService.CloseDialog(this); });
            
            // Permissions are saved before enabled flags, one after the other. The dialog closes
            // whether or not anything changed, and the notice appears only if at least one service
            // call was made.
            Save = commandProvider.CreateRelayCommand(async a =>
            {
                BeginAction();
                var permissionsChanged = await SavePermissions();
                var enabledChanged = await SaveEnabled();
                EndAction();

                if (permissionsChanged || enabledChanged)
                {
                    dialogsService.Information(new InformationParameters
                    {
                        Title = CoreTerms.Information_Text_Information, Text = string.Format(ClientTerms.ExtensionManager_Message_ApplyChanges)
                    });
                }
                
                dialogsService.CloseDialog(this);
            });
            
            UpdatePlugin = commandProvider.CreateRelayCommand(async arg =>
            {
                BeginAction();
                // The command parameter must be a PluginModel; any other object makes the cast
                // throw.
                var plugin = (PluginModel) arg;
                await pluginService.UpdatePlugin(plugin.AssemblyName);
                EndAction();
                dialogsService.Information(new InformationParameters
                {
                    Text = string.Format(ClientTerms.ExtensionManager_Message_PluginUpdated, plugin.AssemblyName.Name)
                });
            });
            
            UninstallPlugin = commandProvider.CreateRelayCommand(arg =>
            {
                var plugin = (PluginModel)arg;
                // Uninstalling happens only inside ConfirmCallback, so nothing changes unless the
                // user confirms.
                dialogsService.Confirmation(new ConfirmationParameters
                {
                    ConfirmCallback = async () =>
                    {
                        BeginAction();
                        await Uninstall(plugin);
                        EndAction();
                    },
                    Title = CoreTerms.Confirmation_Title_Confirmation,
                    Text = string.Format(ClientTerms.ExtensionManager_Message_AreYouSure, plugin.AssemblyName.Name)
                });
            });
        }

        /// <summary>
        /// Assigning a new list at the start discards any earlier results before the plugins are
        /// queried.
        /// </summary>
        private async Task LoadPluginsInfo()
        {
            BlockingProgressModel.IsBusy = true;
            plugins = new List<PluginModel>();
            try
            {
                var assemblies = pluginManager.PluginAssemblies();
                // A null result from the plugin manager leaves the list empty, and the dialog then
                // shows no installed extensions.
                if (assemblies != null)
                {
                    foreach (var assemblyName in assemblies)
                    {
                        // Permanent plugins are created with the permanent flag set, no version
                        // and no permission rows, so SavePermissions later skips them.
                        if (pluginService.IsPermanentPlugin(assemblyName))
                        {
                            var isEnabled = pluginService.IsPluginEnabled(assemblyName);
                            var model = new PluginModel(assemblyName, isEnabled, true, null);
                            plugins.Add(model);
                        }
                        else
                        {
                            var isEnabled = pluginService.IsPluginEnabled(assemblyName);
                            var version = await pluginService.LatestVersion(assemblyName);
                            var path = pluginService.PluginPath(assemblyName);
                            var model = new PluginModel(assemblyName, isEnabled, false, version);
                            // Each non-permanent plugin awaits its version and permissions in
                            // turn, so the load time grows with the number of such plugins.
                            await LoadPermissions(path, model);
                            plugins.Add(model);
                        }
                    }
                }
            }
            finally
            {
                Loaded?.Invoke(this, null);
                BlockingProgressModel.IsBusy = false;
            }
        }

        /// <summary>
        /// Turns the server's permissions for the plugin path into one check-box row per group,
        /// then prepends the tri-state "all groups" row.
        /// </summary>
        private async Task LoadPermissions(Services.Models.ObjectDescriptor pluginServerPath, PluginModel model)
        {
            model.Permissions = new List<PluginPermission>();
            var objectPermissions = await permissionsService.GetPermissions(pluginServerPath.Path.ToString());
            model.DefaultPermission = objectPermissions.DefaultPermission;
            var defPermission = objectPermissions.DefaultPermission != Services.Models.Permissions.DefaultPermission.NoAccess;

            foreach (var groupPermission in objectPermissions.GroupPermissions)
            {
                model.Permissions.Add(new PluginPermission(
                    groupPermission.Name,
                    groupPermission.IsAdmin,
                    (groupPermission.Permissions == (Services.Models.Permissions.Permission.ReadWrite)) ? defPermission : groupPermission.Permissions != Services.Models.Permissions.Permission.NoAccess));
            }

            // Tri-state summary: true if every row has access, false if every row lacks it, null
            // if they are mixed. For example, rows true and false give null. With no group rows,
            // the first All is true, so the summary is true.
            bool? allGroupsValue = null;
            if (model.Permissions.All(x => x.HasAccess != null && x.HasAccess.Value))
            {
                allGroupsValue = true;
            }
            else if (model.Permissions.All(x => x.HasAccess != null && !x.HasAccess.Value))
            {
                allGroupsValue = false;
            }

            var allGroupsItem = new PluginPermission(AllGroupsName, false, false)
            {
                HasAccess = allGroupsValue
            };
            // Any property change on the "all groups" row copies its HasAccess to every other row
            // of the same plugin. This includes setting it to null, which makes those rows
            // indeterminate.
            allGroupsItem.PropertyChanged += (sender, args) =>
            {
                foreach (var pluginPermission in model.Permissions.Where(x => x.GroupName != AllGroupsName))
                {
                    pluginPermission.HasAccess = allGroupsItem.HasAccess;
                }
            };
            // Inserted only after the summary has been computed, so the synthetic row does not
            // count toward it.
            model.Permissions.Insert(0, allGroupsItem);
        }

        /// <summary>
        /// For each non-permanent plugin, only rows that are marked changed and have a definite
        /// value are sent, skipping the "all groups" row. Each is sent as ReadWrite or NoAccess,
        /// together with the default permission kept from loading. Plugins with no such rows get no
        /// service call. The method returns true if any call was made.
        /// </summary>
        private async Task<bool> SavePermissions()
        {
            var isChanged = false;

            foreach (var plugin in PluginsList.Where(x => !x.IsPermanent))
            {
                var path = pluginService.PluginPath(plugin.AssemblyName);
                var objectPermissions = new Services.Models.Permissions.ObjectPermissions
                {
                    DefaultPermission = plugin.DefaultPermission,
                    Path = path.Path.ToString(),
                    GroupPermissions = new List<Services.Models.Permissions.GroupPermission>()
                };

                foreach (var permission in plugin.Permissions.Where(x => x.IsChanged && x.HasAccess != null))
                {
                    if (permission.GroupName == AllGroupsName)
                        continue;

                    objectPermissions.GroupPermissions.Add(new Services.Models.Permissions.GroupPermission
                    {
                        IsAdmin = permission.IsAdmin,
                        Name = permission.GroupName,
                        Permissions = (permission.HasAccess.Value) ? Services.Models.Permissions.Permission.ReadWrite : Services.Models.Permissions.Permission.NoAccess
                    });
                }

                if (objectPermissions.GroupPermissions.Any())
                {
                    await permissionsService.SetPermissions(objectPermissions);
                    isChanged = true;
                }
            }

            return isChanged;
        }

        /// <summary>
        /// Calls EnablePlugin or DisablePlugin for each plugin whose enabled state changed,
        /// permanent ones included, and returns true if there was at least one such plugin.
        /// </summary>
        private async Task<bool> SaveEnabled()
        {
            var isChanged = false;
            var enabledChanged = PluginsList.Where(m => m.IsEnabledChanged);
            foreach (var plugin in enabledChanged)
            {
                if (plugin.IsEnabled)
                {
                    await pluginService.EnablePlugin(plugin.AssemblyName);
                }
                else
                {
                    await pluginService.DisablePlugin(plugin.AssemblyName);
                }

                isChanged = true;
            }

            return isChanged;
        }

        /// <summary>
        /// The plugin is removed from the bound collection only when the service reports success;
        /// otherwise it stays listed and the user sees why.
        /// </summary>
        private async Task Uninstall(PluginModel plugin)
        {
            var result = await pluginService.UninstallPlugin(plugin.AssemblyName);
            if (result)
            {
                PluginsList.Remove(plugin);
                dialogsService.Information(new InformationParameters
                {
                    Title = CoreTerms.Information_Text_Information,
                    Text = string.Format(ClientTerms.ExtensionManager_Message_ApplyChanges)
                });
            }
            else
            {
                dialogsService.Information(new InformationParameters
                {
                    Title = CoreTerms.Information_Text_Information,
                    Text = string.Format(ClientTerms.ExtensionManager_Message_CanNotBeUninstalled, plugin.AssemblyName.Name)
                });
            }
        }

        /// <summary>
        /// BeginAction and EndAction are always paired around a long service call, covering the
        /// dialog while it runs.
        /// </summary>
        private void BeginAction()
        {
            SpinnerButtonModel.IsBusy = true;
            HideDialogContents = true;
        }

        private void EndAction()
        {
            SpinnerButtonModel.IsBusy = false;
            HideDialogContents = false;
        }
    }
}

/*
 * Builds a fixed set of built-in toolbar commands and keeps a filtered, ordered ToolbarCommands
 * list in step with plugin loading and saved preferences. Message-hub subscriptions add or dispose
 * plugin commands, record an enabled plugin's assembly in the preferences, and reload preferences
 * on request. The plugin-loading handler and the preferences reload both end in FilterCommands,
 * which rebuilds ToolbarCommands and publishes ToolbarChanged. Preferences are first loaded on a
 * background task started by the constructor, so ToolbarCommands stays null until that load or a
 * PluginsLoaded message has run FilterCommands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using BrasaRio.Client.Components.TopBar;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Client;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models.Preferences;

namespace BrasaRio.Client.Code
{
    public class ToolbarCommandsProvider : IToolbarCommandsProvider
    {
		#region private & consts

		/// <summary>
		/// These ids are the values stored in preferences to pick and order buttons, so renaming
		/// one makes saved preferences stop matching that button.
		/// </summary>
		private const string NewFoldeButtonId = "NewFolder";
        private const string VersionHistoryButtonId = "VersionHistory";
        private const string CheckInButtonId = "CheckIn";
        private const string CheckOutButtonId = "CheckOut";
        private const string QuickLookButtonId = "QuickLook";
        private const string AddExistingFilesButtonId = "ExistingFiles";
        private const string CreateDocumentButtonId = "CreateDocument";
        private const string MailAsAttachmentButtonId = "MailAsAttachment";
        private const string UpdateDocumentTagsButtonId = "UpdateDocumentTags";
        private const string RefreshButtonId = "Refresh";

        /// <summary>
        /// A preference entry starting with this marker names a plugin assembly rather than a
        /// command id; FilterCommands swaps it for that plugin's command id once the plugin's
        /// buttons are known.
        /// </summary>
        private const string AssemblyPrefix = "~";

        private readonly IPreferencesService preferencesService;
        private readonly IPluginManager pluginManager;
        private readonly IMessageHub messageHub;
        /// <summary>
        /// Holds the built-in commands plus the commands of currently loaded plugins; only the
        /// PluginsLoaded handler changes it after construction.
        /// </summary>
        private readonly List<IBaseToolbarCommand> allCommands;
        /// <summary>
        /// Stays null until the first LoadPreferences completes, which is why every reader checks
        /// it for null first.
        /// </summary>
        private Preferences preferences;

        #endregion

        #region properties

        /// <summary>
        /// Returns a new copy on each call, so callers can enumerate or change it without affecting
        /// the list the plugin handlers modify.
        /// </summary>
        public List<IBaseToolbarCommand> AllCommandsList => allCommands.ToList();
        /// <summary>
        /// Follows the order of the preference entries, or holds every command when preferences
        /// list none.
        /// </summary>
        public List<IBaseToolbarCommand> ToolbarCommands { get; private set; }

        #endregion

        #region ctor

        public ToolbarCommandsProvider(CommandHelper commandHelper, IPreferencesService preferencesService,
            IPluginManager pluginManager, IMessageHub messageHub)
        {
            this.preferencesService = preferencesService;
            this.pluginManager = pluginManager;
            this.messageHub = messageHub;

            allCommands = new List<IBaseToolbarCommand>
                {
                    new ToolbarCommand(NewFoldeButtonId, commandHelper.NewFolderCommand)
                    {
                        Content = ClientTerms.Common_Button_NewFolder,
                        Tooltip = ClientTerms.ToolBar_ButtonTooltip_CreateANewFolder,
                        IconType = 107
                    },
                    new ToolbarCommand(VersionHistoryButtonId, commandHelper.VersionHistoryCommand)
                    {
                        Content = ClientTerms.Common_Button_Versions,
                        Tooltip = ClientTerms.ToolBar_ButtonTooltip_ShowVersionHistory,
                        IconType = 62
                    },
                    new ToolbarCommand(CheckInButtonId, commandHelper.CheckInCommand)
                    {
                        Content = ClientTerms.Common_Button_CheckIn,
                        Tooltip = ClientTerms.ToolBar_ButtonTooltip_CheckInFileToConfirmChanges,
                        IconType = 88
                    },
                    new ToolbarCommand(CheckOutButtonId, commandHelper.CheckOutCommand)
                    {
                        Content = ClientTerms.Common_Button_CheckOut,
                        Tooltip = ClientTerms.ToolBar_ButtonTooltip_CheckOutFileToEdit,
                        IconType = 248
                    },
                    new ToolbarCommand(QuickLookButtonId, commandHelper.QuickLookCommand)
                    {
                        Content = ClientTerms.Common_Button_QuickLook,
                        Tooltip = ClientTerms.ToolBar_ButtonTooltip_PreviewFile,
                        IconType = 93
                    },
                    new ToolbarCommand(AddExistingFilesButtonId, commandHelper.AddExistingFilesCommand)
                    {
                        Content = ClientTerms.Common_Button_Add,
                        Tooltip = ClientTerms.ToolBar_ButtonTooltip_AddFileToBrasaRio,
                        IconType = 99
                    },
                    new ToolbarCommand(CreateDocumentButtonId, commandHelper.CreateDocumentFromMasterCommand)
                    {
                        Content = ClientTerms.Common_Button_Create,
                        Tooltip = ClientTerms.ToolBar_ButtonTooltip_CreateAFileFromATemplate,
                        IconType = 98
                    },
                    new ToolbarCommand(MailAsAttachmentButtonId, commandHelper.MailAsAttachmentCommand)
                    {
                        Content = ClientTerms.Common_Button_Attach,
                        Tooltip = ClientTerms.ToolBar_ButtonTooltip_OpenNewEmailAndAddFileAsAttachment,
                        IconType = 189
                    },
                    new ToolbarCommand(UpdateDocumentTagsButtonId, commandHelper.UpdateDocumentTagsCommand)
                    {
                        Content = ClientTerms.Common_Button_UpdateTags,
                        Tooltip = ClientTerms.ToolBar_ButtonTooltip_UpdateAFilesTags,
                        IconType = 234
                    },
                    new ToolbarCommand(RefreshButtonId, commandHelper.RefreshCommand)
                    {
                        Content = ClientTerms.Common_Button_Refresh,
                        Tooltip = ClientTerms.ToolBar_ButtonTooltip_Refresh,
                        IconType = 205
                    }
                }
                ;

            // subscribe for the message
            messageHub.Messages<PluginsLoaded>().Subscribe(x =>
            {
                if (x.IsLoaded)
                {
                    // load plugins
                    foreach (var command in pluginManager.PluginsToolbarButtons)
                    {
                        // Plugin commands are appended after the built-ins, so with empty
                        // preferences they show at the end of the toolbar.
                        allCommands.Add(command);
                    }
                }
                else
                {
                    // unload plugins
                    foreach (var pluginToolbarCommand in allCommands.OfType<IPluginCommand>().ToList())
                    {
                        // The ToList snapshot above lets items be removed from allCommands inside
                        // this loop without breaking the enumeration.
                        pluginToolbarCommand.Dispose();
                        allCommands.Remove(pluginToolbarCommand);
                    }
                }

                // filter commnads and display on all toolbars
                FilterCommands();
            });

            messageHub.Messages<Core.Messages.PluginEnabled>().Subscribe(async x =>
            {
                // add plugin assembly to preferences; an empty list already shows every command
                if (preferences?.ToolbarCommands == null || preferences.ToolbarCommands.Count == 0)
                {
                    // Adding a marker to an empty list would switch the toolbar from showing
                    // everything to showing only this plugin.
                    return;
                }

                // For an assembly named P this stores "~P"; this handler does not call
                // FilterCommands, so the marker is resolved into a command id only by a later
                // filter run.
                preferences.ToolbarCommands.Add($"{AssemblyPrefix}{x.PluginAssembly.Name}");
                await preferencesService.Save(preferences);
            });

            // subscribe for preferences updated
            messageHub.Messages<CommonChangeRequest>()
                .Where(x => x.Action == CommonAction.PreferencesChangeRequested)
                .Subscribe(async x =>
                {
                    // Re-reads preferences and refilters, so edits made elsewhere reach every
                    // toolbar.
                    await LoadPreferences();
                });

            // Runs on the thread pool so the constructor does not wait; FilterCommands and its
            // ToolbarChanged message then run on that thread.
            Task.Run(LoadPreferences);
        }

        private async Task LoadPreferences()
        {
            // Replaces the whole object, so marker replacements that FilterCommands made only in
            // memory are undone and then done again by the next filter run.
            preferences = await preferencesService.Load();

            // filter commnads and display on all toolbars
            FilterCommands();
        }

        #endregion

        #region implementation

        /// <summary>
        /// With no preference entries every command is shown; otherwise preference entries are
        /// mapped to commands in order, after markers of loaded plugins are turned into command
        /// ids.
        /// </summary>
        private void FilterCommands()
        {
            if (preferences?.ToolbarCommands == null || preferences.ToolbarCommands.Count == 0)
            {
                // load all toolbar commnads & plugins
                ToolbarCommands = new List<IBaseToolbarCommand>(allCommands);
            }
            else
            {
                #region find assemblies that are loaded and update preferences

                // The ToList snapshot is needed because the loop body removes or replaces entries
                // in the same list.
                foreach (var assembly in preferences.ToolbarCommands.Where(x => x.StartsWith(AssemblyPrefix))
                         .ToList())
                {
                    // Replace strips every "~" in the entry, not only the leading one, so "~P"
                    // becomes "P".
                    var assemblyFullName = assembly.Replace(AssemblyPrefix, string.Empty);
                    // When the button list is null or no plugin matches, id is null and the marker
                    // stays; it is then dropped by the null filter below because no command has
                    // that id.
                    var id = pluginManager.PluginsToolbarButtons?
                        .FirstOrDefault(x => x.PluginAssembly?.Name == assemblyFullName)?.Id;

                    if (!string.IsNullOrEmpty(id))
                    {
                        var index = preferences.ToolbarCommands.IndexOf(assembly);
                        // For ["Refresh","~P","CheckIn"] with plugin id "PX", the marker becomes
                        // "PX" in place; if "PX" is already in the list, the marker is just
                        // removed so the button does not appear twice.
                        if (preferences.ToolbarCommands.Contains(id))
                        {
                            preferences.ToolbarCommands.RemoveAt(index);
                        }
                        else
                        {
                            preferences.ToolbarCommands[index] = id;
                        }
                    }
                }

                #endregion

                // Ids with no matching command, such as those of unloaded plugins, map to null and
                // are filtered out.
                ToolbarCommands = preferences.ToolbarCommands.Select(id =>
                    allCommands.FirstOrDefault(command => command.Id == id)).Where(x => x != null).ToList();
            }

            // notify provider has changed
            messageHub.Publish(new CommonChangeRequest(CommonAction.ToolbarChanged));
        }

        #endregion
    }
}

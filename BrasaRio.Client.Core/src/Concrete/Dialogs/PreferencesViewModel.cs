/*
 * Backs the preferences dialog. LoadModel reads the stored Preferences asynchronously, turns its
 * enum settings into groups of boolean flags and its extension list into one comma-separated
 * string. Save writes those flags and strings back into the same Preferences object and persists
 * it. Plugin settings tabs are built on a worker thread the first time the extensions tab is
 * selected, behind a busy overlay, and every built plugin must accept SavePreferences before
 * anything is stored. The toolbar tab moves commands between a selected list and an available
 * list, and the order of the selected list becomes the saved toolbar.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using BrasaRio.Client.Core;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Mails;
using BrasaRio.Services.Models.Preferences;
using BrasaRio.Utils;
using Version = System.Version;
#endregion
namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class PreferencesViewModel : BaseDialogViewModel
    {
        #region Declarations

        private readonly IConnectionsService connectionsService;
        private readonly IDialogsService dialogsService;
        private readonly IPreferencesService preferencesService;
        private readonly IToolbarCommandsProvider toolbarCommandsProvider;

        private List<ListItem> connectionsList;
        private bool isChangesNewFiles;
        private bool isExcludeList;
        /// <summary>
        /// The loaded Preferences instance. Save changes this same object in place and hands it to
        /// the service, so edits reach storage only through the values copied into it there.
        /// </summary>
        private Preferences preferences;
        private string fileExtensionListTitle;
        private ILazySettingsOption selectedExtensionsTab;
        private bool isExtentionsTabSelected;
        public const string HelpNamespace = "Preferences";

        /// <summary>
        /// The two toolbar lists are changed in place first, and then the properties are reassigned
        /// with new List copies so that their setters raise change notifications.
        /// </summary>
        private List<IBaseToolbarCommand> availableToolbarCommands;
        private List<IBaseToolbarCommand> selectedToolbarCommands;
        private IBaseToolbarCommand availableCommandsSelectedItem;
        private IBaseToolbarCommand selectedCommandsSelectedItem;

        #endregion Declarations
        #region Public properties
        public ICommand Cancel { get; set; }

        public ICommand Save { get; set; }
        public ICommand Load { get; set; }

        public ICommand CreateTestEmail { get; set; }

        public ICommand TypeSelectionChanged { get; set; }

        #region MonitorEnum

        public List<ListItem> ConnectionsList
        {
            get { return connectionsList; }
            set
            {
                connectionsList = value;
                OnNotifyPropertyChanged("ConnectionsList");
            }
        }

        #endregion Public properties
        #region Dateformats
        /// <summary>
        /// The date and text format flags are plain auto-properties that raise no notifications, so
        /// LoadModel raises their change events itself after setting them.
        /// </summary>
        public bool IsDateFormatLocal { get; set; }

        public bool IsDateFormatRow { get; set; }

        #endregion Dateformats
        #region TextFormats

        /// <summary>
        /// If more than one text format flag is true, Save's later checks win: Choose overrides
        /// Simple, and Simple overrides RichText.
        /// </summary>
        public bool IsFormatRichText { get; set; }

        public bool IsFormatSimple { get; set; }

        public bool IsFormatChoose { get; set; }

        #endregion TextFormats
        #region EmailTab

        /// <summary>
        /// Parsed by ApplyMailingList; while this is null, the mailing list already held in
        /// preferences stays untouched.
        /// </summary>
        public string MailingList { get; set; }

        #endregion EmailTab
        #region ApplicationTab

        /// <summary>
        /// LoadModel fills this as a comma-separated string, and Save splits it again, drops empty
        /// entries and trims spaces.
        /// </summary>
        public string FileExtensionExcludeList { get; set; }

        public string FileExtensionIncludeList { get; set; }

        public Preferences Preferences
        {
            get { return preferences; }
            set
            {
                preferences = value;
                OnNotifyPropertyChanged(nameof(Preferences));
            }
        }
        public bool IsChangesNewFiles
        {
            get { return isChangesNewFiles; }
            set
            {
                isChangesNewFiles = value;
                OnNotifyPropertyChanged("IsChangesNewFiles");
            }
        }

        public bool IsExcludeList
        {
            get { return isExcludeList; }
            set
            {
                isExcludeList = value;
                OnNotifyPropertyChanged("IsExcludeList");
            }
        }


        public string FileExtensionListTitle
        {
            get { return fileExtensionListTitle; }
            set
            {
                fileExtensionListTitle = value;
                OnNotifyPropertyChanged("FileExtensionListTitle");
            }
        }

        #endregion ApplicationTab
        #region Extensions Tab

        public List<ILazySettingsOption> ExtensionsSettings { get; private set; }

        public ILazySettingsOption SelectedExtensionsTab
        {
            get { return selectedExtensionsTab; }
            set
            {
                selectedExtensionsTab = value;

                OnNotifyPropertyChanged("SelectedExtensionsTab");
            }
        }

        /// <summary>
        /// Raised only from the IsExtentionsTabSelected setter; its one handler is attached in the
        /// constructor.
        /// </summary>
        private event EventHandler ExtensionsCreationRequest;

        public bool IsExtentionsTabSelected
        {
            get { return isExtentionsTabSelected; }
            set
            {
                isExtentionsTabSelected = value;
                OnNotifyPropertyChanged("IsExtentionsTabSelected");
                // Loading is requested only while ExtensionsSettings is null; once the handler has
                // assigned it, later selections of the tab load nothing.
                if (isExtentionsTabSelected && ExtensionsSettings == null)
                    ExtensionsCreationRequest?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Busy overlay, shown while plugin settings are being built.
        /// </summary>
        public BlockScreenViewModel ExtensionsBlockScreenModel { get; }

        #endregion Extensions Tab
        #region Toolbar Tab

        public ICommand FromAvailableToSelected { get; set; }

        public ICommand FromSelectedToAvailable { get; set; }

        public ICommand MoveSelectedCommandUp { get; set; }

        public ICommand MoveSelectedCommandDown { get; set; }

        public List<IBaseToolbarCommand> AvailableToolbarCommands
        {
            get => availableToolbarCommands;
            set
            {
                availableToolbarCommands = value;
                OnNotifyPropertyChanged(nameof(AvailableToolbarCommands));
            }
        }

        public List<IBaseToolbarCommand> SelectedToolbarCommands
        {
            get => selectedToolbarCommands;
            set
            {
                selectedToolbarCommands = value;
                OnNotifyPropertyChanged(nameof(SelectedToolbarCommands));
            }
        }

        public IBaseToolbarCommand AvailableCommandsSelectedItem
        {
            get => availableCommandsSelectedItem;
            set
            {
                availableCommandsSelectedItem = value;
                OnNotifyPropertyChanged(nameof(AvailableCommandsSelectedItem));
            }
        }

        public IBaseToolbarCommand SelectedCommandsSelectedItem
        {
            get => selectedCommandsSelectedItem;
            set
            {
                selectedCommandsSelectedItem = value;
                OnNotifyPropertyChanged(nameof(SelectedCommandsSelectedItem));
            }
        }

        #endregion Toolbar Tab

        #endregion Public properties
        #region Constructors

        /// <summary>
        /// mailService, fileSystemHelper, applicationService, messageHub, context and pluginManager
        /// are not stored in fields; they are captured only by the command lambdas and the
        /// extension handler below.
        /// </summary>
        public PreferencesViewModel(IDialogsService dialogsService,
            ICommandProvider commandProvider, IConnectionsService connectionsService,
            IPreferencesService preferencesService,
            IMailService mailService, IFileSystemHelper fileSystemHelper,
            IApplicationService applicationService, IMessageHub messageHub, IContext context,
            IPluginManager pluginManager, HelpHelper helpHelper, BlockScreenViewModel blockScreenViewModel, IToolbarCommandsProvider toolbarCommandsProvider)
        {
            this.dialogsService = dialogsService;
            this.preferencesService = preferencesService;
            this.toolbarCommandsProvider = toolbarCommandsProvider;
            this.connectionsService = connectionsService;

            ExtensionsBlockScreenModel = blockScreenViewModel;
            ExtensionsBlockScreenModel.LabelText = CoreTerms.Common_Message_Loading;
            HelpLink = helpHelper.GetHelpLink(HelpNamespace);

            #region EventHendlers
            Cancel = commandProvider.CreateRelayCommand
                (a => { this.dialogsService.CloseDialog(this); }
                );

            // Save runs only when Validate and SavePluginsSettins both succeed; otherwise the
            // dialog stays open and nothing is stored.
            Save = commandProvider.CreateRelayCommand(async s =>
             {
                 if (Validate() && SavePluginsSettins())
                 {
                     // Flags map back to enums; when no flag of a group is set, the stored value
                     // for that group is kept.
                     if (IsDateFormatLocal)
                         preferences.DateFormat = DateFormatType.Local;
                     if (IsDateFormatRow)
                         preferences.DateFormat = DateFormatType.Raw;

                     if (IsFormatRichText)
                         preferences.FormatText = FormatTextType.RichText;
                     if (IsFormatSimple)
                         preferences.FormatText = FormatTextType.Simplpe;
                     if (IsFormatChoose)
                         preferences.FormatText = FormatTextType.Choose;
                     // Example: ".tmp; .log\n" splits into ".tmp", " .log" and "", the empty entry
                     // is dropped, and trimming gives [".tmp", ".log"].
                     if (FileExtensionExcludeList != null)
                     {
                         var list = FileExtensionExcludeList.Split(
                             new[] { ',', '\n', '\r', ';' });
                         preferences.FileExtensionExcludeList = new List<string>(list).FindAll(m => m.Length > 0);
                         preferences.FileExtensionExcludeList = preferences.FileExtensionExcludeList
                             .Select(extension => extension.Trim(new[] { ' ' })).ToList();
                     }

                     ApplyMailingList();

                     // Only commands with a non-empty Id are persisted, in the order of
                     // SelectedToolbarCommands, so the Up and Down moves decide the saved toolbar
                     // order.
                     preferences.ToolbarCommands = SelectedToolbarCommands.Select(x => x.Id)
                         .Where(x => !string.IsNullOrEmpty(x)).ToList();

                     await preferencesService.Save(preferences);

                     // The change request is published only while the context reports a
                     // connection; otherwise the preferences are only stored.
                     if (context.IsConnected)
                     {
                         messageHub.Publish(new CommonChangeRequest
                         {
                             Action = CommonAction.PreferencesChangeRequested
                         });
                     }

                     this.dialogsService.CloseDialog(this);
                 }
             });

            // Builds a test mail from the stored From, Text and Subject and sends it to the
            // mailing list as currently typed, with a logo image attached.
            CreateTestEmail = commandProvider.CreateRelayCommand(s =>
            {
                if (Validate())
                {
                    Mail mail = new Mail
                    {
                        From = preferences.From,
                        Body = preferences.Text,
                        Subject = preferences.Subject
                    };
                    // This writes the parsed addresses into the in-memory Preferences before any
                    // Save, so the test mail uses edits that have not been saved yet.
                    ApplyMailingList();
                    mail.To = preferences.MailingList;

                    // The attachments folder under the application data folder is created when
                    // missing, and the logo is extracted from the embedded resource only if the
                    // file does not exist, so later test mails reuse the file on disk.
                    string attachmentsFolder = fileSystemHelper.ApplicationDataFolder + "\\.attachments";

                    if (!fileSystemHelper.CheckFolder(attachmentsFolder))
                    {
                        fileSystemHelper.CreateFolder(attachmentsFolder);
                    }

                    string imagePath = attachmentsFolder + "\\large_dm_logo_transparent_background.png";

                    if (!fileSystemHelper.CheckFile(imagePath).Exists)
                    {
                        using (var stream = applicationService.GetResourceStream("BrasaRio.Client.Styles.Resources.large_dm_logo_transparent_background.png"))
                        {
                            fileSystemHelper.SaveFile(imagePath, stream, false);
                        }
                    }

                    mail.Attachments = new List<string> { imagePath };

                    mailService.Send(mail);
                }
            });

            // Re-runs ChangedType, so the exclude-list flags follow the monitor option currently
            // held in preferences.
            TypeSelectionChanged = commandProvider.CreateRelayCommand(
                b =>
                {
                    ChangedType();
                });

            // The handler shows the busy overlay, then on a thread-pool thread reads the plugin
            // settings and calls CreateElement on each. Back on the awaiting context, it hides the
            // overlay, announces the new list and selects the first tab.
            ExtensionsCreationRequest += async (sender, args) =>
            {
                ExtensionsBlockScreenModel.IsBusy = true;

                await Task.Run(() =>
                {
                    System.Threading.Thread.Sleep(100);
                    ExtensionsSettings = pluginManager.PluginsSettings;
                    // If PluginsSettings is null, ExtensionsSettings stays null, so no tab is
                    // selected and the next selection of the tab requests loading again.
                    ExtensionsSettings?.ForEach(x => x.CreateElement());
                });

                ExtensionsBlockScreenModel.IsBusy = false;
                // ExtensionsSettings has a private setter with no notification, so its change is
                // raised here after the worker finishes.
                OnNotifyPropertyChanged("ExtensionsSettings");
                SelectedExtensionsTab = ExtensionsSettings?.FirstOrDefault();
            };
            #endregion EventHendlers

            #region Toolbar Tab

            // Enabled only while an item is chosen in the available list; that item is appended to
            // the end of the selected list and removed from the available one.
            FromAvailableToSelected = commandProvider.CreateRelayCommand
                (a => AvailableCommandsSelectedItem != null,
                 a =>
                 {
                     selectedToolbarCommands.Add(AvailableCommandsSelectedItem);
                     SelectedToolbarCommands = new List<IBaseToolbarCommand>(selectedToolbarCommands);
                     availableToolbarCommands.Remove(AvailableCommandsSelectedItem);
                     AvailableToolbarCommands = new List<IBaseToolbarCommand>(availableToolbarCommands);
                 }
                );

            // The reverse move: the chosen selected command goes to the end of the available list.
            FromSelectedToAvailable = commandProvider.CreateRelayCommand
                (a => SelectedCommandsSelectedItem != null,
                 a =>
                 {
                     availableToolbarCommands.Add(SelectedCommandsSelectedItem);
                     AvailableToolbarCommands = new List<IBaseToolbarCommand>(availableToolbarCommands);
                     selectedToolbarCommands.Remove(SelectedCommandsSelectedItem);
                     SelectedToolbarCommands = new List<IBaseToolbarCommand>(selectedToolbarCommands);
                 }
                );

            // Enabled unless the chosen command is already first. Example: [A, B, C] with C chosen
            // gives pos 2; removing C leaves [A, B], and inserting at 1 gives [A, C, B].
            MoveSelectedCommandUp = commandProvider.CreateRelayCommand
                (a => (selectedCommandsSelectedItem != null && selectedToolbarCommands.IndexOf(selectedCommandsSelectedItem) != 0),
                 a =>
                 {
                     var pos = selectedToolbarCommands.IndexOf(selectedCommandsSelectedItem);
                     selectedToolbarCommands.Remove(selectedCommandsSelectedItem);
                     selectedToolbarCommands.Insert(--pos, SelectedCommandsSelectedItem);
                     SelectedToolbarCommands = new List<IBaseToolbarCommand>(selectedToolbarCommands);
                     SelectedToolbarCommands = new List<IBaseToolbarCommand>(selectedToolbarCommands);
                 }
                );

            // Enabled unless the chosen command is already last. Example: [A, B, C] with A chosen
            // gives pos 0; removing A leaves [B, C], and inserting at 1 gives [B, A, C].
            MoveSelectedCommandDown = commandProvider.CreateRelayCommand
                (a => (selectedCommandsSelectedItem != null && selectedToolbarCommands.IndexOf(selectedCommandsSelectedItem) != selectedToolbarCommands.Count - 1),
                 a =>
                 {
                     var pos = selectedToolbarCommands.IndexOf(selectedCommandsSelectedItem);
                     selectedToolbarCommands.Remove(SelectedCommandsSelectedItem);
                     selectedToolbarCommands.Insert(++pos, SelectedCommandsSelectedItem);
                     SelectedToolbarCommands = new List<IBaseToolbarCommand>(selectedToolbarCommands);
                 }
                );

            #endregion Toolbar Tab
            // LoadModel is async void and is not awaited, so the constructor returns before
            // preferences and the toolbar lists are filled.
            LoadModel();
        }
        #endregion Constructors

        #region Public methods

        /// <summary>
        /// If the extensions tab was never opened, ExtensionsSettings is null and this returns true
        /// without asking any plugin. At the first plugin that refuses, it switches to that
        /// plugin's tab, shows a message and stops. Later plugins are not asked, while earlier ones
        /// have already run SavePreferences.
        /// </summary>
        private bool SavePluginsSettins()
        {
            if (ExtensionsSettings != null)
            {
                foreach (var pluginSettings in ExtensionsSettings)
                {
                    if (!pluginSettings.SavePreferences())
                    {
                        IsExtentionsTabSelected = true;
                        SelectedExtensionsTab = pluginSettings;
                        dialogsService.Information(new InformationParameters
                        {
                            Title = "Erro in saving settings",
                            Text = $"Settings of {pluginSettings.Header} plugin are invalid and can't be saved"
                        });
                        return false;
                    }
                }
            }
            return true;
        }

        #endregion Public methods
        #region Private methods

        /// <summary>
        /// Awaits the stored preferences, sets one flag per matching enum value, lists connections,
        /// and joins the exclude list, e.g. [".tmp", ".log"] becomes ".tmp, .log". It then updates
        /// the monitor flags and fills both toolbar lists.
        /// </summary>
        private async void LoadModel()
        {
            preferences = await preferencesService.Load();

            if (preferences.DateFormat == DateFormatType.Local)
                IsDateFormatLocal = true;
            if (preferences.DateFormat == DateFormatType.Raw)
                IsDateFormatRow = true;

            if (preferences.FormatText == FormatTextType.RichText)
                IsFormatRichText = true;
            if (preferences.FormatText == FormatTextType.Simplpe)
                IsFormatSimple = true;
            if (preferences.FormatText == FormatTextType.Choose)
                IsFormatChoose = true;

            OnNotifyPropertyChanged(nameof(IsDateFormatLocal));
            OnNotifyPropertyChanged(nameof(IsDateFormatRow));
            OnNotifyPropertyChanged(nameof(IsFormatRichText));
            OnNotifyPropertyChanged(nameof(IsFormatSimple));
            OnNotifyPropertyChanged(nameof(IsFormatChoose));

            ConnectionsList = await connectionsService.List();

            if (preferences.FileExtensionExcludeList != null)
            {
                FileExtensionExcludeList = "";
                foreach (var s in preferences.FileExtensionExcludeList)
                {
                    if (FileExtensionExcludeList.Length > 0)
                        FileExtensionExcludeList += ", ";
                    FileExtensionExcludeList += s;
                }
            }
            ChangedType();

            SelectedToolbarCommands = toolbarCommandsProvider.ToolbarCommands;
            // Except drops every command already on the toolbar from the available list, and it
            // also collapses duplicates in AllCommandsList into one entry.
            AvailableToolbarCommands = toolbarCommandsProvider.AllCommandsList.Except(SelectedToolbarCommands).ToList();
        }

        /// <summary>
        /// Syncs the monitor flags with preferences.OptionMonitorContents. Only ChangesAndNewFiles
        /// turns on the exclude list and sets its title.
        /// </summary>
        private void ChangedType()
        {
            if (preferences.OptionMonitorContents == OptionMonitorContentsType.ChangesAndNewFiles)
            {
                IsChangesNewFiles = true;

                if (preferences.OptionMonitorContents == OptionMonitorContentsType.ChangesAndNewFiles)
                {
                    FileExtensionListTitle = CoreTerms.Preferences_Title_ExcludeList;
                    IsExcludeList = true;
                }
            }
            else
            {
                // Any other option clears both flags but leaves FileExtensionListTitle at its last
                // value.
                IsChangesNewFiles = false;
                IsExcludeList = false;
            }
        }

        /// <summary>
        /// Unlike the extension list, addresses are not trimmed here, so "a@x, b@x" keeps a leading
        /// space on the second entry. A null MailingList keeps the stored list.
        /// </summary>
        private void ApplyMailingList()
        {
            if (MailingList != null)
            {
                // Example: "a@x;b@x\r\n" splits into "a@x", "b@x", "" and "", and the empty
                // entries are dropped by the FindAll below.
                var list = MailingList.Split(
                    new[] { ',', '\n', '\r', ';' });
                preferences.MailingList = new List<string>(list);
                preferences.MailingList = preferences.MailingList.FindAll(m => m.Length > 0);
            }
        }

        private bool Validate()
        {
            return true;
        }

        #endregion Private methods
    }
}

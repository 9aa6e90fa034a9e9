/*
 * Keeps the state and injected services that the command set reads, and uses message-hub
 * subscriptions to keep that state current while the application runs. The constructor stores its
 * dependencies, starts with an empty selection, loads preferences and creates the commands, and
 * only then subscribes. From then on, connection, template, update-check, preference, tab,
 * attachment and plugin messages each update one piece of state or run one command. The selection,
 * read-only and search checks read the tabs service each time they are asked.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Helpers.Updater;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Pipeline.HostViews;
using BrasaRio.Pipeline.HostViews.Extensions;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Preferences;

namespace BrasaRio.Client.Core.Concrete.Helpers
{
  public partial class CommandHelper
  {
    /// <summary>
    /// Starts as an empty collection and is replaced, not filled, by ChangeActiveSelection. After a
    /// selection or tab change it refers to the tabs service's own collection.
    /// </summary>
    public ObservableCollection<ListViewItemElement> ActiveSelection { get; set; }
    /// <summary>
    /// Lazy services are resolved on first use of Value. The tabs service is reached only this way,
    /// in the selection, search and rebinding code below.
    /// </summary>
    private readonly Lazy<IDialogsService> dialogsService;
    private readonly Lazy<IApplicationService> applicationService;
    private readonly IMessageHub messageHub;
    private readonly ICommandProvider commandProvider;
    private readonly Lazy<ITabsService> tabsService;
    private readonly ITrashService trashService;
    private readonly IFileSystemHelper fileSystemHelper;
    private readonly IFavoritesService favoritesService;
    private readonly ISubscriptionsService subscriptionsService;
    private readonly IVersionService versionService;
    private readonly IDocumentsService documentsService;
    private readonly IPrintService printService;
    private readonly IPreferencesService preferencesService;
    private readonly IFoldersService foldersService;
    private readonly IMailService mailService;
    private readonly IContext context;
    private readonly ProgressHelper progressHelper;
    private readonly IUiPreferencesService uiPreferencesService;
    private readonly AdministrationHelper administrationHelper;
    private readonly AutoUpdateHelper autoUpdateHelper;
    private readonly IPrintHelper printHelper;
    /// <summary>
    /// Both flags change only in the ConnectionChanged handler, so they stay false until the first
    /// such message arrives.
    /// </summary>
    private bool IsConnected { get; set; }
    private bool IsReadOnly { get; set; }
    /// <summary>
    /// Set by LoadPreferences during construction and replaced whenever a
    /// PreferencesChangeRequested message finishes reloading.
    /// </summary>
    private Preferences preferences;

    /// <summary>
    /// With exactly one selected item, that item's flag decides. With none or several selected, the
    /// selected path of the tabs service decides, and a missing path gives false. For example, two
    /// selected items with a read-only selected path give true.
    /// </summary>
    private bool IsSelectedItemReadOnly
    {
      get
      {
        if ( ActiveSelection?.Count == 1 )
          return ActiveSelection[ 0 ].IsReadOnly;

        return tabsService.Value.SelectedPath != null &&
               tabsService.Value.SelectedPath.IsReadOnly;
      }
      // Assignments are discarded; every read recomputes the value from the selection and the tabs
      // service.
      set
      {
      }
    }

    /// <summary>
    /// Set to true by a TemplateChangesCanceled message; nothing in this file sets it back to
    /// false.
    /// </summary>
    private bool TemplateChangesCanceled { get; set; }

    /// <summary>
    /// True when the active tab name is non-empty and contains either localized term. The check
    /// uses ordinal, case-sensitive matching. A null or empty name gives false before Contains is
    /// reached.
    /// </summary>
    private bool IsSearch
    {
      get
      {
        return string.IsNullOrEmpty(tabsService.Value.ActiveTabName) == false &&
               ( tabsService.Value.ActiveTabName.Contains(CoreTerms
                                                            .CommandHelper_Text_Searching) ||
                 tabsService.Value.ActiveTabName.Contains(CoreTerms
                                                            .CommandHelper_Text_View) );
      }
    }

    private ObjectDescriptor ComparedObject { get; set; }
    /// <summary>
    /// These three plugin references stay null until a PluginsLoaded message with IsLoaded set
    /// arrives. They are cleared again when one arrives with IsLoaded false.
    /// </summary>
    private ICompareExtension ComparePlugin { get; set; }
    private IPluginHostView CustomFooterPlugin { get; set; }
    private IPluginCommand UnpackEmailPluginCommand { get; set; }

    /// <summary>
    /// Follows the value carried by the latest SetAttachmentRequested message.
    /// </summary>
    private bool IsAttachment { get; set; }

    /// <summary>
    /// Paste and copy are exposed as plain ICommand, unlike the IRelayCommand properties that
    /// follow.
    /// </summary>
    public ICommand PasteCommand { get; private set; }
    public ICommand CopyCommand { get; private set; }

    public IRelayCommand ChangePasswordCommand { get; private set; }

    public IRelayCommand ShowInExplorerCommand { get; private set; }

    public IRelayCommand ShowInDriveCommand { get; private set; }

    public IRelayCommand QuickLookCommand { get; private set; }

    public IRelayCommand CopyLinkToClipboardCommand { get; private set; }

    public IRelayCommand CopyUniversalLinkToClipboardCommand { get; private set; }

    public IRelayCommand AddToFavouritesCommand { get; private set; }

    public IRelayCommand EmptyTrashcanCommand { get; private set; }

    public IRelayCommand CreateDocumentFromMasterCommand { get; private set; }

    public IRelayCommand CheckOutCommand { get; private set; }

    public IRelayCommand UndoCheckOutCommand { get; private set; }

    public IRelayCommand CheckInCommand { get; private set; }

    public IRelayCommand NewFolderCommand { get; private set; }

    public IRelayCommand EditFolderCommand { get; private set; }

    public IRelayCommand UpdateDocumentTagsCommand { get; private set; }

    public IRelayCommand MailAsAttachmentCommand { get; private set; }

    public IRelayCommand SubscribeCommand { get; private set; }

    public IRelayCommand PreferencesCommand { get; private set; }

    public IRelayCommand ExtensionManagerCommand { get; private set; }

    public IRelayCommand ExitCommand { get; private set; }

    public IRelayCommand RefreshCommand { get; private set; }

    public IRelayCommand RefreshAllCommand { get; private set; }

    public IRelayCommand ConnectCommand { get; private set; }

    public IRelayCommand DisConnectCommand { get; private set; }

    public IRelayCommand NewServerCommand { get; private set; }

    public IRelayCommand AboutCommand { get; private set; }

    public IRelayCommand AutoUpdateCommand { get; private set; }

    public IRelayCommand HelpCommand { get; private set; }

    public IRelayCommand OpenRenameCommand { get; private set; }

    public IRelayCommand VersionHistoryCommand { get; private set; }

    public IRelayCommand AddExistingFilesCommand { get; private set; }

    public IRelayCommand PrintCommand { get; private set; }

    public IRelayCommand OpenInTabCommand { get; private set; }

    public IRelayCommand OpenEnclosingFolderCommand { get; private set; }

    public IRelayCommand CreateShareCommand { get; private set; }

    public IRelayCommand EditShareCommand { get; private set; }

    public IRelayCommand MoveToTrashCommand { get; private set; }

    public IRelayCommand RestoreFromTrashCommand { get; private set; }

    public IRelayCommand DeleteCommand { get; private set; }

    public IRelayCommand DownloadFilesCommand { get; private set; }

    public IRelayCommand OpenViewCommand { get; private set; }

    public IRelayCommand OpenEditCommand { get; private set; }

    public IRelayCommand PermissionsCommand { get; private set; }

    public IRelayCommand StartCompare { get; private set; }

    public IRelayCommand CompareTo { get; private set; }

    public IRelayCommand PrintSpecial { get; private set; }

    public IRelayCommand LicenceManagerCommand { get; private set; }

    public IRelayCommand EmailServerConfigurationCommand { get; private set; }

    public IRelayCommand UsersAndGroupsCommand { get; private set; }

    public IRelayCommand TagManagerCommand { get; private set; }

    public IRelayCommand TemplateManagerRelayCommand { get; private set; }

    public IRelayCommand ShowAdminFoldersCommand { get; private set; }

    public IRelayCommand ShowEveryFolderCommand { get; private set; }

    public IRelayCommand UnpackEmailCommand { get; private set; }
    public IRelayCommand DuplicateCommand { get; private set; }
    public IRelayCommand EmptyCommand { get; private set; }
    public IRelayCommand NotImplementedCommand { get; private set; }

    public CommandHelper( Lazy<IDialogsService> dialogsService, Lazy<IApplicationService> applicationService,
                          Lazy<ITabsService> tabsService, ITrashService trashService, ICommandProvider commandProvider,
                          IFileSystemHelper fileSystemHelper, IFavoritesService favoritesService,
                          ISubscriptionsService subscriptionsService, IVersionService versionService,
                          IMessageHub messageHub, IDocumentsService documentsService,
                          IPrintService printService, IPreferencesService preferencesService,
                          IFoldersService foldersService,
                          IContext context, IMailService mailService,
                          ProgressHelper progressHelper, IUiPreferencesService uiPreferencesService,
                          AdministrationHelper administrationHelper,
                          AutoUpdateHelper autoUpdateHelper,
                          IPluginManager pluginManager,
                          RecentDocumentsHelper recentDocumentsHelper,
                          IPrintHelper printHelper )
    {
      this.dialogsService = dialogsService;
      this.applicationService = applicationService;
      this.messageHub = messageHub;
      this.documentsService = documentsService;
      this.printService = printService;
      this.commandProvider = commandProvider;
      this.tabsService = tabsService;
      this.trashService = trashService;
      this.fileSystemHelper = fileSystemHelper;
      this.favoritesService = favoritesService;
      this.subscriptionsService = subscriptionsService;
      this.versionService = versionService;
      this.preferencesService = preferencesService;
      this.foldersService = foldersService;
      this.context = context;
      this.mailService = mailService;
      this.progressHelper = progressHelper;
      this.uiPreferencesService = uiPreferencesService;
      this.administrationHelper = administrationHelper;
      this.autoUpdateHelper = autoUpdateHelper;
      this.printHelper = printHelper;
      // An empty collection is in place before any message, so the selection count is 0 rather
      // than a null reference on first read.
      ActiveSelection = new ObservableCollection<ListViewItemElement>();

      IsAttachment = false;
      // Preferences are loaded before the commands are created, and both happen before any
      // subscription below can deliver a message.
      LoadPreferences();
      CreateCommands();

      // The read-only flag comes from the context at the moment the connection changes, not from
      // the message.
      messageHub.Messages<ConnectionChanged>().Subscribe(
       e =>
       {
         // Each message overwrites the previous connection state; no history is kept.
         IsConnected = e.IsConnected;
         IsReadOnly = context.IsReadOnly;
       } );

      // Each CommonChangeRequest filter below makes its own subscription to the same message
      // stream, so one message runs only the handler whose action matches.
      messageHub.Messages<CommonChangeRequest>().Where(m => m.Action == CommonAction.TemplateChangesCanceled).
                 Subscribe( e => { TemplateChangesCanceled = true; } );

      // The message itself is passed as the command parameter. AutoUpdateCommand is used as
      // CreateCommands left it, because this subscription is made after CreateCommands.
      messageHub.Messages<CommonChangeRequest>().
                 Where( m => m.Action == CommonAction.CheckAvailableUpdates ).
                 Subscribe( e => { AutoUpdateCommand.Execute( e ); } );

      // The handler returns before the load completes. Until the awaited Load finishes,
      // preferences keeps its previous value, so reads in between see the old settings.
      messageHub.Messages<CommonChangeRequest>().Where(m => m.Action == CommonAction.PreferencesChangeRequested).
                 Subscribe(async e => { preferences = await preferencesService.Load(); } );

      // A selection change inside a tab and a switch between tabs both rebind ActiveSelection the
      // same way.
      messageHub.Messages<TabChangeRequest>().Where(m => m.Action == TabAction.SelectionChanged).
                 Subscribe(e => { ChangeActiveSelection(); } );

      messageHub.Messages<CommonChangeRequest>().Where(m => m.Action == CommonAction.TabChanged).
                 Subscribe(e => { ChangeActiveSelection(); } );

      // The flag takes the message's value as sent, whether true or false.
      messageHub.Messages<SetAttachmentRequested>().
                 Subscribe( e => { IsAttachment = e.IsAttachment; } );

      // Plugin references are looked up again on every load notification, so a later load replaces
      // earlier results.
      messageHub.Messages<PluginsLoaded>()
                .Subscribe(x =>
                 {
                   // When IsLoaded is false, all three references are reset to null instead of
                   // keeping stale plugin objects.
                   if (x.IsLoaded)
                   {
                     // The compare plugin is found by extension interface, while the other two are
                     // found by PluginType.
                     ComparePlugin = pluginManager.FindPluginExtension<ICompareExtension>();
                     UnpackEmailPluginCommand = pluginManager.FindPluginCommand(PluginType.UnpackEmail);
                     CustomFooterPlugin = pluginManager.FindPlugin(PluginType.CustomFooter);
                   }
                   else
                   {
                     ComparePlugin = null;
                     UnpackEmailPluginCommand = null;
                     CustomFooterPlugin = null;
                   }
                 });
    }

    private void ChangeActiveSelection()
    {
      // If the tabs service value or its selection is null, a new empty collection is used
      // instead. This keeps ActiveSelection from being set to null here, so the Count check in
      // IsSelectedItemReadOnly works on a collection.
      ActiveSelection = tabsService.Value?.ActiveSelection ?? new ObservableCollection<ListViewItemElement>();
    }
  }
}

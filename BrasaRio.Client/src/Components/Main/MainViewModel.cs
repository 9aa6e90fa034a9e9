#pragma warning disable 4014

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Autofac;
using Caliburn.Micro;
using BrasaRio.Client.Code;
using BrasaRio.Client.Components.Tab;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Helpers;
using BrasaRio.Localizations.Properties.Client;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Models;
using BrasaRio.WebDavClient.Models;

namespace BrasaRio.Client.Components.Main;

/// <summary>
/// Registered as the application's ITabsService in the constructor. SaveSelectedTab uses the screen
/// index SelectedTab as an index into OpenedTabs, so it relies on both lists being kept in the same
/// order.
/// </summary>
public class MainViewModel : Conductor<IScreen>.Collection.OneActive, ITabsService
{
    private readonly IMessageHub messageHub;
    private readonly ILifetimeScope scope;
    private readonly IUiPreferencesService uiPreferencesService;
    private readonly IDialogsService dialogsService;
    private readonly HistoryHelper historyHelper;
    /// <summary>
    /// Upper bound used both when restoring saved tabs on connect and when the user asks for a new
    /// tab in NewTabOpen.
    /// </summary>
    private const int ALLOWED_TABS_COUNT = 25;
    private int selectedTab;
    private bool singleTab;
    /// <summary>
    /// Set to true on each connect and cleared by the first OpenTabRequested handled afterwards, so
    /// MainViewInitialized is published once per connection.
    /// </summary>
    private bool isInitializedOnConnect;

    public SpinnerViewModel SpinnerModel { get; }

    public int SelectedTab
    {
        get => selectedTab;
        set
        {
            // The field is stored before SaveSelectedTab runs, because that method reads
            // SelectedTab to find the tab id to persist.
            selectedTab = value;
            SaveSelectedTab();
            NotifyOfPropertyChange();
        }
    }

    public bool SingleTab
    {
        get => singleTab;
        set
        {
            singleTab = value;
            NotifyOfPropertyChange();
        }
    }

    public ICommand OpenNewTab { get; }
    public ICommand CloseTab { get; }
    public ICommand CloseOtherTabs { get; }
    public ICommand DeselectItems { get; }

    /// <summary>
    /// Null when nothing is active or the active screen is not a tab adapter; callers below fall
    /// back to Guid.Empty.
    /// </summary>
    public Guid? ActiveTabId => (ActiveItem as TabAdapterViewModel)?.TabViewModel.TabId;

    public string ActiveTabName
    {
        get => (ActiveItem as TabAdapterViewModel)?.DisplayName;
        set
        {
            if (ActiveItem is TabAdapterViewModel tabAdapterViewModel)
                tabAdapterViewModel.DisplayName = value;
        }
    }

    /// <summary>
    /// Stays null until the first ConnectionChanged with IsConnected, which replaces it with an
    /// empty list that the OpenTabRequested handler then fills.
    /// </summary>
    public List<BrasaRio.Services.Models.Tab> OpenedTabs { get; set; }

    public int AllowedTabsCount => ALLOWED_TABS_COUNT;

    /// <summary>
    /// These members forward to the active tab's list view and yield null, or false for the CanMove
    /// flags, when no tab adapter is active.
    /// </summary>
    public ObservableCollection<ListViewItemElement> ActiveSelection =>
        (ActiveItem as TabAdapterViewModel)?.ListView.SelectedItems;

    public List<ITagDescriptor> CurrentColumns => (ActiveItem as TabAdapterViewModel)?.ListView.CurrentColumns;
    public ObjectDescriptor SelectedPath => (ActiveItem as TabAdapterViewModel)?.ListView.SelectedPath;
    public ExtendedObjectDescriptor RootFolder => (ActiveItem as TabAdapterViewModel)?.ListView.RootPath;
    public bool CanMoveUp => ActiveItem is TabAdapterViewModel tabAdapterViewModel && tabAdapterViewModel.ListView.CanMoveUp;
    public bool CanMoveDown => ActiveItem is TabAdapterViewModel tabAdapterViewModel && tabAdapterViewModel.ListView.CanMoveDown;
    public bool CanMoveOutside => ActiveItem is TabAdapterViewModel tabAdapterViewModel && tabAdapterViewModel.ListView.CanMoveOutside;

    public MainViewModel(IMessageHub messageHub, ILifetimeScope scope, IUiPreferencesService uiPreferencesService,
        IDialogsService dialogsService, IAccessService accessService, HistoryHelper historyHelper,
        AppWindowHelper appWindowHelper, LinkParserHelper linkParserHelper, SpinnerViewModel spinnerModel)
    {
        // Registered before any subscription so that handlers reached through ServiceProviders can
        // already see this instance.
        ServiceProviders.Tabs = this;
        this.messageHub = messageHub;
        this.scope = scope;
        this.uiPreferencesService = uiPreferencesService;
        this.dialogsService = dialogsService;
        this.historyHelper = historyHelper;
        SpinnerModel = spinnerModel;

        OpenNewTab = new RelayCommand(_ => NewTabOpen());
        CloseTab = new RelayCommand(ClosingTab);
        CloseOtherTabs = new RelayCommand(ClosingOtherTabs);
        DeselectItems = new RelayCommand(ClearSelection);
        // Tabs are matched to the changed folders by comparing the saved Path string with each
        // folder's Path.ToString().
        messageHub.Messages<TabRootFolderChangeRequested>().Subscribe((e) =>
        {
            var tabs = OpenedTabs.Where(t => e.Folders.Any(f => f.Path.ToString() == t.Path)).ToList();
            // Tabs on removed folders are closed. Otherwise each affected tab is repointed to the
            // folder's new path and asked to refresh.
            if (e.AreRemoved)
            {
                CloseUnavailableTabs(tabs);
            }
            else
            {
                foreach (var tab in tabs)
                {
                    // The folder is looked up again per tab to get its NewPath and IsReadOnly, and
                    // a tab with no match is left untouched.
                    var folder = e.Folders.FirstOrDefault(f => f.Path.ToString() == tab.Path);
                    if (folder == null)
                        continue;

                    tab.Path = folder.NewPath;
                    tab.IsReadOnly = folder.IsReadOnly;
                    messageHub.Publish(new RefreshRequested { TabId = tab.TabId, NewPath = folder.NewPath });
                }
            }

            // Saved in both branches. In the removal branch ClosingTab has already saved once per
            // closed tab.
            uiPreferencesService.SaveTabs(OpenedTabs);
        });

        messageHub.Messages<OpenTabRequested>().Subscribe((e) =>
        {
            // Open activates the new screen synchronously up to ChangeActiveItemAsync. The model
            // is added only if the active tab now carries the requested name, which confirms that
            // the new screen became active.
            Open(e.Name, e.Path, e.TabId);
            if (ActiveTabName == e.Name)
            {
                // TabId is taken from the now-active screen, so it equals e.TabId when the request
                // supplied one.
                OpenedTabs.Add(new BrasaRio.Services.Models.Tab
                {
                    TabId = ActiveTabId ?? Guid.Empty,
                    Name = e.Name,
                    Path = e.Path,
                    Search = e.SearchView,
                    IsAdmin = e.IsAdmin,
                    IsReadOnly = e.IsReadOnly,
                    Index = e.Index,
                    DoLoad = e.DoLoad,
                    NavigationHistory = e.NavigationHistory
                });
                // The folder is loaded here explicitly because ChangeActiveItemAsync ran inside
                // Open before this model existed, so it found nothing to load.
                if (e.DoLoad)
                {
                    messageHub.Publish(new ShowFolderRequested
                        {
                            TabId = ActiveTabId!.Value,
                            Folder = new ObjectDescriptor { Path = new DavPath(e.Path), IsReadOnly = e.IsReadOnly },
                            ViewId = e.ViewId,
                            IsAdmin = e.IsAdmin,
                            SearchView = e.SearchView,
                            Action = e.Action
                        }
                    );
                }
            }

            // With no ViewId the left bar shows the main tree. With a ViewId it switches to the
            // views panel and selects that view for the active tab.
            if (string.IsNullOrEmpty(e.ViewId))
            {
                messageHub.Publish(new LeftBarChangeRequest
                {
                    TabId = ActiveTabId ?? Guid.Empty, Action = LeftBarAction.BrasaRioTabActivate
                });
            }
            else
            {
                messageHub.Publish(new LeftBarChangeRequest
                {
                    TabId = ActiveTabId ?? Guid.Empty, Action = LeftBarAction.ViewsTabActivate
                });
                messageHub.Publish(new ViewsChangeRequest { TabId = ActiveTabId ?? Guid.Empty, ViewId = e.ViewId });
            }

            appWindowHelper.BringBrasaRioToFront();

            // Only the first tab opened after a connect triggers MainViewInitialized.
            if (isInitializedOnConnect)
            {
                messageHub.Publish(new MainViewInitialized());
                isInitializedOnConnect = false;
            }
        });

        // Marshalled to the dispatcher because the handler creates screens and closes windows. The
        // async lambda means later awaits resume on that thread.
        messageHub.Messages<ConnectionChanged>().ObserveOnDispatcher().Subscribe(async (e) =>
        {
            if (e.IsConnected)
            {
                isInitializedOnConnect = true;
                // The list is reset before the saved tabs are replayed, because each replayed
                // OpenTabRequested appends to it.
                OpenedTabs = new List<BrasaRio.Services.Models.Tab>();
                var uiPreferences = await uiPreferencesService.Load();
                var validTabs = new List<BrasaRio.Services.Models.Tab>();
                if (uiPreferences.Tabs is { Count: > 0 })
                {
                    foreach (var uiPreferencesTab in uiPreferences.Tabs)
                    {
                        // Each saved path is checked one at a time. Tabs the user can no longer
                        // open are dropped silently.
                        var canOpen = await accessService.CanOpen(new ObjectDescriptor
                        {
                            Path = new DavPath(uiPreferencesTab.Path)
                        });
                        if (canOpen)
                        {
                            validTabs.Add(uiPreferencesTab);
                        }
                    }

                    if (validTabs.Any())
                    {
                        // The cap is applied in stored order before sorting by Index. For example,
                        // with 30 valid tabs the first 25 stored are kept and then ordered by
                        // Index.
                        var tabs = validTabs.Take(AllowedTabsCount).OrderBy(t => t.Index).ToList();
                        // With no saved selection, the first tab after sorting becomes selected.
                        if (uiPreferences.SelectedTabId == null && tabs.Count > 0)
                        {
                            //Pick first if not select
                            uiPreferences.SelectedTabId = tabs.First().TabId;
                        }

                        // selectedIndex is the selected tab's position among the requests as they
                        // are published, which becomes the screen index that
                        // SetSelectedTabRequested uses.
                        var selectedIndex = -1;
                        var counter = 0;
                        foreach (var tab in tabs)
                        {
                            messageHub.Publish(new OpenTabRequested
                            {
                                TabId = tab.TabId,
                                Path = tab.Path,
                                Name = tab.Name,
                                IsAdmin = tab.IsAdmin,
                                IsReadOnly = tab.IsReadOnly,
                                NavigationHistory = tab.NavigationHistory,
                                Action = tab.Search != null ? OpenTabAction.RunSearch : null,
                                SearchView = tab.Search,
                                ViewId = tab.ViewId,
                                DoLoad = tab.TabId == uiPreferences.SelectedTabId,
                                Index = tab.Index
                            });
                            if (tab.TabId == uiPreferences.SelectedTabId)
                            {
                                selectedIndex = counter;
                            }

                            counter++;
                        }

                        // Selection goes through the hub. The TabChangeRequest subscription below
                        // sets SelectedTab, which also persists it.
                        if (selectedIndex != -1)
                        {
                            messageHub.Publish(new TabChangeRequest
                            {
                                Action = TabAction.SetSelectedTabRequested,
                                TabIndex = selectedIndex
                            });
                        }
                    }
                    else
                    {
                        // Saved tabs existed but none passed the access check, so a default
                        // Contents tab is opened instead.
                        NewTabOpen();
                    }
                }

                // The start-up argument is cleared before the awaits so that a later reconnection
                // does not open the same link again.
                if (!string.IsNullOrEmpty(Bootstrapper.StartUpArg))
                {
                    var path = Bootstrapper.StartUpArg;
                    Bootstrapper.StartUpArg = null;
                    var startUpPath = await linkParserHelper.GetStartUpPath(path);
                    if (await linkParserHelper.VerifyPath(startUpPath))
                    {
                        var isAdmin = await linkParserHelper.IsPathAdminFolder(startUpPath);
                        messageHub.Publish(new OpenTabRequested
                        {
                            Path = startUpPath, Name = startUpPath, IsAdmin = isAdmin,
                            Action = OpenTabAction.OpenLink
                        });
                    }
                }
                else if (GetChildren().ToList().Count == 0)
                {
                    NewTabOpen();
                }
            }
            else
            {
                // On disconnect every screen and dialog is closed. OpenedTabs is not cleared here
                // and is replaced on the next connect.
                CloseAllTabs();
                CloseAllDialogs();
            }
        });

        // Setting SelectedTab also saves the selected tab id through its setter.
        messageHub.Messages<TabChangeRequest>().Where(m => m.Action == TabAction.SetSelectedTabRequested)
            .Subscribe((e) => SelectedTab = e.TabIndex);

        messageHub.Messages<CommonChangeRequest>().Where(e => e.Action == CommonAction.CloseAdminTabs)
            .Subscribe(e =>
            {
                // CloseUnavailableTabs opens a default tab if closing the admin tabs leaves none.
                var tabs = OpenedTabs.Where(t => t.IsAdmin).ToList();
                CloseUnavailableTabs(tabs);
                uiPreferencesService.SaveTabs(OpenedTabs);
            });

        messageHub.Messages<CommonChangeRequest>().Where(e => e.Action == CommonAction.CloseHiddenTabs)
            .Subscribe(e =>
            {
                // A tab counts as hidden when its display name begins with a dot.
                var tabs = OpenedTabs.Where(t => t.Name.StartsWith(".")).ToList();
                CloseUnavailableTabs(tabs);
                uiPreferencesService.SaveTabs(OpenedTabs);
            });

        messageHub.Messages<CommonChangeRequest>().Where(e => e.Action == CommonAction.CloseEveryFolderTabs)
            .Subscribe(e =>
            {
                // Tabs are matched by their localized display names for the home and trash
                // folders, not by path.
                var tabs = OpenedTabs.Where(t =>
                    t.Name.Equals(ClientTerms.MainAdapter_FolderName_Home) ||
                    t.Name.Equals(ClientTerms.MainAdapter_FolderName_Trash)).ToList();
                CloseUnavailableTabs(tabs);
                uiPreferencesService.SaveTabs(OpenedTabs);
            });
    }

    /// <summary>
    /// Closes the first remaining child on each pass until none remain. The loop ends only as each
    /// close removes its screen from the children. OpenedTabs is left untouched.
    /// </summary>
    public void CloseAllTabs()
    {
        while (GetChildren().ToList().Any())
        {
            var tabs = GetChildren().ToList();
            var first = tabs.First() as IClose;
            first?.TryCloseAsync();
        }
    }

    /// <summary>
    /// A fresh screen is resolved from the Autofac scope for every call. When an id is given, it
    /// replaces the screen's own TabId.
    /// </summary>
    public void Open(string name, string folderPath, Guid? id = null)
    {
        var newTab = scope.Resolve<TabAdapterViewModel>();
        newTab.DisplayName = name;
        if (id != null)
        {
            newTab.TabViewModel.TabId = id.Value;
            newTab.TabViewModel.SetTabId();
        }

        // The new tab inherits the collapsed state of every left-bar tree from the tab that is
        // currently active, so switching tabs keeps the same layout.
        if (ActiveItem is TabAdapterViewModel activeTab)
        {
            newTab.LeftBar.BrasaRioTab.AwaitingAddTreeCollapsed = activeTab.LeftBar.BrasaRioTab.AwaitingAddTreeCollapsed;
            newTab.LeftBar.BrasaRioTab.CheckedOutTreeCollapsed = activeTab.LeftBar.BrasaRioTab.CheckedOutTreeCollapsed;
            newTab.LeftBar.BrasaRioTab.BrasarioTreeCollapsed = activeTab.LeftBar.BrasaRioTab.BrasarioTreeCollapsed;
            newTab.LeftBar.BrasaRioTab.FavouritesTreeCollapsed = activeTab.LeftBar.BrasaRioTab.FavouritesTreeCollapsed;
            newTab.LeftBar.BrasaRioTab.RecentsTreeCollapsed = activeTab.LeftBar.BrasaRioTab.RecentsTreeCollapsed;
            newTab.LeftBar.BrasaRioTab.SubscriptionsTreeCollapsed = activeTab.LeftBar.BrasaRioTab.SubscriptionsTreeCollapsed;
        }

        ActivateItemAsync(newTab);

        // SingleTab is true only while exactly one screen exists.
        SingleTab = Items.Count == 1;
    }

    public void SaveTabs()
    {
        uiPreferencesService.SaveTabs(OpenedTabs);
    }

    /// <summary>
    /// A negative or out-of-range index saves null. For example, SelectedTab 3 with only 2 opened
    /// tabs stores no selection.
    /// </summary>
    public void SaveSelectedTab()
    {
        var tabId = SelectedTab > -1 && OpenedTabs.Count > SelectedTab
            ? OpenedTabs[SelectedTab]?.TabId
            : null;

        uiPreferencesService.SaveSelectedTab(tabId);
    }

    public void NewTabOpen()
    {
        // When OpenedTabs is null the lifted comparison is false, so the limit message is shown
        // instead of a tab being opened.
        if (OpenedTabs?.Count < AllowedTabsCount)
        {
            messageHub.Publish(new OpenTabRequested
            {
                Path = "/Contents/", Name = "Contents", IsAdmin = false, Index = OpenedTabs.Count
            });
            return;
        }

        dialogsService.Information(new InformationParameters
        {
            Text = string.Format(CoreTerms.OpenTab_Message_Limit, AllowedTabsCount)
        });
    }

    /// <summary>
    /// Runs its pre-activation work before calling the base method, so ActiveItem still refers to
    /// the tab being left until then.
    /// </summary>
    protected override async Task ChangeActiveItemAsync(IScreen newItem, bool closePrevious, CancellationToken cancellationToken)
    {
        if (newItem is TabAdapterViewModel newTab)
        {
            // Finds the persisted model by TabId. It is null while Open is activating a screen
            // whose model has not been added yet.
            var openedTab = OpenedTabs.FirstOrDefault(t => t.TabId == newTab.TabViewModel.TabId);
            if (openedTab != null)
            {
                // The folder is loaded on first activation or when DoLoad forces it. Both flags
                // are then updated so that later switches to this tab do not reload it.
                if (!openedTab.Loaded || openedTab.DoLoad)
                {
                    messageHub.Publish(new ShowFolderRequested
                        {
                            TabId = newTab.TabViewModel.TabId,
                            Folder = ObjectDescriptor.Create(new DavPath(openedTab.Path), openedTab.IsReadOnly),
                            ViewId = openedTab.ViewId,
                            IsAdmin = openedTab.IsAdmin,
                            SearchView = openedTab.Search,
                            Action = openedTab.Search != null ? OpenTabAction.RunSearch : null
                        }
                    );
                    openedTab.Loaded = true;
                    openedTab.DoLoad = false;
                }
            }

            // Called before base.ChangeActiveItemAsync, so ActiveTabId still refers to the tab being
            // left.
            historyHelper.ChangeTab(newTab.TabViewModel.TabId, ActiveTabId);

            // The breadcrumb is updated only when the tab has a root path. For a search view, the
            // breadcrumb path is the root path with the tab's display name appended.
            if (!string.IsNullOrEmpty(newTab.TabViewModel.ListView.RootPath.Path.ToString()))
            {
                messageHub.Publish(new TabChangeRequest
                {
                    TabId = newTab.TabViewModel.TabId,
                    Action = TabAction.SelectionChanged,
                    BreadcrumbObject = newTab.TabViewModel.ListView.SearchView == null
                        ? newTab.TabViewModel.ListView.RootPath
                        : new ObjectDescriptor { Path = new DavPath(newTab.TabViewModel.ListView.RootPath.Path + newTab.DisplayName) }
                });
            }
        }

        // The base conductor performs the actual deactivation of the old screen and activation of
        // the new one.
        await base.ChangeActiveItemAsync(newItem, closePrevious, cancellationToken);

        if (newItem != null && newItem != ActiveItem)
        {
            messageHub.Publish(new CommonChangeRequest { Action = CommonAction.TabChanged });
            messageHub.Publish(new CommonChangeRequest { Action = CommonAction.RootFolderChanged });
            messageHub.Publish(new LeftBarUpdateRequest(LeftBarCollection.RecentDocuments));
            messageHub.Publish(new LeftBarUpdateRequest(LeftBarCollection.Favourites));
            messageHub.Publish(new LeftBarUpdateRequest(LeftBarCollection.Subscriptions));
        }
    }

    /// <summary>
    /// ClosingTab saves after each tab it closes. A default tab is opened if the list ends up
    /// empty.
    /// </summary>
    private void CloseUnavailableTabs(List<BrasaRio.Services.Models.Tab> tabs)
    {
        foreach (var tab in tabs)
        {
            ClosingTab(tab);
        }

        if (!OpenedTabs.Any())
        {
            NewTabOpen();
        }
    }

    /// <summary>
    /// Accepts either a screen, from the CloseTab command, or a Tab model, from the bulk-close
    /// paths, and looks up the other half by TabId. Nothing happens unless both are found.
    /// </summary>
    private void ClosingTab(object param)
    {
        BrasaRio.Services.Models.Tab openedTab = null;
        TabAdapterViewModel tabToClose = null;
        if (param is TabAdapterViewModel tabToCloseParam)
        {
            openedTab = OpenedTabs.FirstOrDefault(tab => tab.TabId == tabToCloseParam.TabViewModel.TabId);
            tabToClose = tabToCloseParam;
        }

        if (param is BrasaRio.Services.Models.Tab tabToRemove)
        {
            tabToClose = Items.Select(i => i as TabAdapterViewModel)
                .FirstOrDefault(tab => tab?.TabViewModel.TabId == tabToRemove.TabId);
            openedTab = tabToRemove;
        }

        if (openedTab != null && tabToClose != null)
        {
            // The model is removed and the list saved before the screen is closed, so the
            // persisted tabs no longer include it.
            OpenedTabs.Remove(openedTab);
            uiPreferencesService.SaveTabs(OpenedTabs);
            tabToClose.TryCloseAsync();
        }
    }

    /// <summary>
    /// Every model except the one for the given screen is removed and its screen closed. The list
    /// is saved once after the loop rather than after each tab.
    /// </summary>
    private void ClosingOtherTabs(object param)
    {
        if (param is TabAdapterViewModel tabToNotClose)
        {
            var tabsToRemove = OpenedTabs.Where(tab => tab.TabId != tabToNotClose.TabViewModel.TabId).ToList();
            foreach (var removedTab in tabsToRemove)
            {
                OpenedTabs.Remove(removedTab);
                (Items.Select(i => i as TabAdapterViewModel)
                    .FirstOrDefault(tab => tab?.TabViewModel.TabId == removedTab.TabId))
                    ?.TryCloseAsync();
            }

            uiPreferencesService.SaveTabs(OpenedTabs);
        }
    }

    private void ClearSelection(object param)
    {
        (ActiveItem as TabAdapterViewModel)?.ListView.ClearSelection();
    }

    /// <summary>
    /// Closes open dialog windows, identified by a DataContext derived from BaseDialogViewModel,
    /// while holding the window collection's SyncRoot.
    /// </summary>
    public void CloseAllDialogs()
    {
        lock (Application.Current.Windows.SyncRoot)
        {
            // A count of one or less means only the main window is open, so there is nothing to
            // close.
            if (Application.Current.Windows.Count <= 1)
                return;

            for (var i = 0; i < Application.Current.Windows.Count; i++)
            {
                var window = Application.Current.Windows[i];
                if (window?.DataContext is BaseDialogViewModel)
                {
                    window.Close();
                }
            }
        }
    }
}

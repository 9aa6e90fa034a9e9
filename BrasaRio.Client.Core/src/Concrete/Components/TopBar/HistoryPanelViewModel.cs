/*
 * Mirrors the active tab's navigation history, held by HistoryHelper, into two bindable lists and
 * exposes Back and Forward commands that step through it. Message hub subscriptions keep the lists
 * and the enable flags current: tab history changes rebuild the lists, tab switches refresh them,
 * and Enable/DisableButtons requests toggle both flags. Navigating moves the helper's position,
 * takes its updated lists and publishes a ShowFolderRequested so the folder view loads that entry.
 * The constructor subscribes before creating the commands, then starts with both flags false and
 * the lists loaded.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using BrasaRio.WebDavClient.Models;

namespace BrasaRio.Client.Core.Concrete.Components.TopBar;

public class HistoryPanelViewModel : BaseViewModel
{
    private readonly IMessageHub messageHub;
    private readonly ICommandProvider commandProvider;
    private readonly HistoryHelper historyHelper;
    /// <summary>
    /// Its Value is read only when a tab message is filtered or a navigation runs, never during
    /// construction.
    /// </summary>
    private readonly Lazy<ITabsService> tabsService;
    private ObservableCollection<NavigationHistoryItem> backHistory;
    private ObservableCollection<NavigationHistoryItem> forwardHistory;
    private bool isConnected;
    private bool isBackEnabled;
    private bool isForwardEnabled;

    public HistoryPanelViewModel(ICommandProvider commandProvider,
        HistoryHelper historyHelper,
        IMessageHub messageHub,
        Lazy<ITabsService> tabsService)
    {
        this.messageHub = messageHub;
        this.commandProvider = commandProvider;
        this.historyHelper = historyHelper;
        this.tabsService = tabsService;

        RegisterSubscriptions();

        CreateCommands();
        messageHub.Messages<ConnectionChanged>()
            .Subscribe(e => IsConnected = e.IsConnected);
        messageHub.Messages<CommonChangeRequest>()
            .Where(e => e.Action == CommonAction.TabChanged)
            .Subscribe(e => RefreshHistory());
        IsForwardEnabled = false;
        IsBackEnabled = false;
        RefreshHistory();
    }

    private void RegisterSubscriptions()
    {
        // ActiveTabId is read again for each message, so requests for background tabs are dropped.
        var tabSubscriptions = messageHub.Messages<TabChangeRequest>()
            .Where(e => e.TabId == tabsService.Value.ActiveTabId)
            .Subscribe(e =>
            {
                // Both flags drop first; if the helper has no current tab item, the early return
                // leaves them false. Actions other than the two history changes skip the rebuild
                // but still re-enable both flags below.
                IsForwardEnabled = false;
                IsBackEnabled = false;
                if (e.Action is TabAction.NavigationForwardHistoryChanged 
                    or TabAction.NavigationHistoryChanged)
                {
                    if (historyHelper.CurrentTabItem == null)
                    {
                        return;
                    }

                    // New collections are built from the helper's items, so the panel holds copies
                    // rather than the helper's own lists.
                    BackHistory =
                        new ObservableCollection<NavigationHistoryItem>(
                            historyHelper.CurrentTabItem.BackItems);
                    ForwardHistory =
                        new ObservableCollection<NavigationHistoryItem>(
                            historyHelper.CurrentTabItem.ForwardItems);
                }

                IsForwardEnabled = true;
                IsBackEnabled = true;
            });
        RegisterForDispose(tabSubscriptions);


        // These two subscriptions set both flags regardless of how many history items exist.
        var btnEnableSubscription = messageHub.Messages<CommonChangeRequest>()
            .Where(e => e.Action is CommonAction.EnableButtons)
            .Subscribe(e =>
            {
                IsForwardEnabled = true;
                IsBackEnabled = true;
            });
        RegisterForDispose(btnEnableSubscription);

        var btnDisableSubscription = messageHub.Messages<CommonChangeRequest>()
            .Where(e => e.Action is CommonAction.DisableButtons)
            .Subscribe(e =>
            {
                IsForwardEnabled = false;
                IsBackEnabled = false;
            });
        RegisterForDispose(btnDisableSubscription);
    }

    /// <summary>
    /// With no current tab item both lists become empty, so Back and Forward cannot execute.
    /// </summary>
    private void RefreshHistory()
    {
        BackHistory = new ObservableCollection<NavigationHistoryItem>(
            historyHelper.CurrentTabItem?.BackItems ??
            new ObservableCollection<NavigationHistoryItem>());

        ForwardHistory = new ObservableCollection<NavigationHistoryItem>(
            historyHelper.CurrentTabItem?.ForwardItems ??
            new ObservableCollection<NavigationHistoryItem>());
    }

    private void CreateCommands()
    {
        // CanExecute checks only the list counts; IsBackEnabled and IsForwardEnabled are separate
        // bound values and are not consulted here.
        Back = commandProvider.CreateRelayCommand(o => BackHistory.Count > 0,
            NavigateBack);
        Forward = commandProvider.CreateRelayCommand(o => ForwardHistory.Count > 0,
            NavigateForward);
    }

    private void Navigate(NavigationHistoryItem item, bool forward)
    {
        historyHelper.Navigate(item, forward);
        // Unlike the copies made elsewhere, these are the helper's own collections, assigned after
        // Navigate has updated them.
        BackHistory = historyHelper.CurrentTabItem.BackItems;
        ForwardHistory = historyHelper.CurrentTabItem.ForwardItems;
        // The request is built from the entry the helper now points at and flagged
        // LoadFromHistory; with no active tab the id falls back to Guid.Empty.
        messageHub.Publish(new ShowFolderRequested
        {
            TabId = tabsService.Value.ActiveTabId ?? Guid.Empty,
            Folder = ObjectDescriptor.Create(
                new DavPath(historyHelper.CurrentTabItem.CurrentItem.Path),
                historyHelper.CurrentTabItem.CurrentItem.IsReadOnly),
            IsAdmin = historyHelper.CurrentTabItem.CurrentItem.IsAdmin,
            ViewId = historyHelper.CurrentTabItem.CurrentItem.SearchView?.Id,
            LoadFromHistory = true
        });
    }

    /// <summary>
    /// The command parameter must be the NavigationHistoryItem picked from the list. The flag stays
    /// false until a tab history message or an EnableButtons request sets it again.
    /// </summary>
    private void NavigateForward(object obj)
    {
        IsForwardEnabled = false;
        Navigate((NavigationHistoryItem)obj, true);
    }

    private void NavigateBack(object obj)
    {
        IsBackEnabled = false;
        Navigate((NavigationHistoryItem)obj, false);
    }

    public ICommand Back { get; set; }
    public ICommand Forward { get; set; }

    /// <summary>
    /// Each set raises a change notification, even when the same collection is assigned again.
    /// </summary>
    public ObservableCollection<NavigationHistoryItem> BackHistory
    {
        get { return backHistory; }
        set
        {
            backHistory = value;
            OnNotifyPropertyChanged();
        }
    }

    public ObservableCollection<NavigationHistoryItem> ForwardHistory
    {
        get { return forwardHistory; }
        set
        {
            forwardHistory = value;
            OnNotifyPropertyChanged();
        }
    }

    public bool IsConnected
    {
        get { return isConnected; }
        set
        {
            isConnected = value;
            OnNotifyPropertyChanged();
        }
    }

    public bool IsBackEnabled
    {
        get => isBackEnabled;
        set
        {
            isBackEnabled = value;
            OnNotifyPropertyChanged();
        }
    }

    public bool IsForwardEnabled
    {
        get => isForwardEnabled;
        set
        {
            isForwardEnabled = value;
            OnNotifyPropertyChanged();
        }
    }
}

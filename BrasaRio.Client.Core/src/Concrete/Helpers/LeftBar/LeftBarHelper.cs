/*
 * Keeps the left navigation bar's data in step with the server and with local file monitoring:
 * root folders, favourites, recent documents, checked-out items, files awaiting add,
 * subscriptions, views and shares. The constructor subscribes to message-hub requests. Most
 * collections load in two steps: a *FromServer method fetches the data and raises a private event,
 * and the handler wired in the constructor rebuilds a plain List and its ObservableCollection,
 * then publishes a LeftBarChangeRequest naming what was loaded. Incremental ChangedItem and
 * monitor messages edit the plain lists in place and copy them into the observable collections.
 * Cached preferences decide sort order, requested columns and monitoring. ChangedCounter and
 * AddedCounter feed the files indicator message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Core.Models.Shares;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Models;
using DavPath = BrasaRio.WebDavClient.Models.DavPath;
using BrasaRio.Services.Models.Administration.Tags;
using BrasaRio.Services.Models.Preferences;
using BrasaRio.Services.Models.Search;
using BrasaRio.Localizations.Properties.Core;
using ListViewItem = BrasaRio.Client.Core.Models.ListViewItem;

namespace BrasaRio.Client.Core.Concrete.Helpers.LeftBar
{
    /// <summary>
    /// Two copies of each list are kept: a plain List that is sorted and edited, and an
    /// ObservableCollection exposed to callers that is refilled from it. Full loads assign new
    /// instances to both, so readers should fetch the property again after the matching
    /// LeftBarChangeRequest arrives.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class LeftBarHelper
    {
        /// <summary>
        /// Cap on the number of entries in CheckedOutList. LoadCheckedOut stops adding entries at
        /// this count, and MarkChangedDocuments trims the sorted list back to it. CheckedOutCounter
        /// is computed over every search result, so it can be larger than the number of entries
        /// shown.
        /// </summary>
        private const int CheckOutList_MaxCount = 50;

        /// <summary>
        /// Number of files left in AwaitingAddedFilesList after exclusion filtering, not the number
        /// of display rows, since several files can be grouped under one folder row. It is set by
        /// UpdateAwaitingAddList and zeroed by ClearAwaitingAddCollection.
        /// </summary>
        internal int AddedCounter;
        /// <summary>
        /// Null means "not loaded". A LeftBarChangeRequest with LoadShares only fetches while this
        /// is null, and losing the connection sets it back to null.
        /// </summary>
        internal List<ShareListItem> Shares;
        /// <summary>
        /// Like Shares, these stay null until LoadViews runs; the LoadViews request reloads them if
        /// either one is null.
        /// </summary>
        internal List<Models.ViewListItem> PersonalViews;
        internal List<Models.ViewListItem> SharedViews;
        /// <summary>
        /// Used only to ask for ShowEveryFolder. Connection state and the user name come from the
        /// separate context field.
        /// </summary>
        private readonly IContext contextLogin;
        private readonly IFavoritesService favoritesService;
        private readonly IRecentDocumentsService recentDocumentsService;

        private readonly IFoldersService foldersService;
        private readonly ISearchService searchService;
        private readonly IMessageHub messageHub;
        private readonly IPreferencesService preferencesService;
        private readonly ISubscriptionsService subscriptionsService;
        private readonly IFileSystemHelper fileSystemHelper;
        private readonly IContext context;
        private readonly IMonitoredDocumentsService monitoredDocumentsService;
        private readonly IRegexFilterHelper regexFilterHelper;
        private readonly IViewsService viewsService;
        private readonly ISharesService sharesService;
        /// <summary>
        /// True when the folder/file listing style is Separated. It is passed to both comparers,
        /// and it holds its default of false until LoadPreferences has finished.
        /// </summary>
        private bool firstFoldersPreference;
        /// <summary>
        /// Cached monitoring mode. It decides whether checked-out searches request checksum and
        /// last-modified columns, whether local files are compared, whether awaiting-add documents
        /// are loaded and whether the indicator is published.
        /// </summary>
        private OptionMonitorContentsType monitorPreference;
        /// <summary>
        /// File name patterns whose matches are dropped from the awaiting-add files. It is compared
        /// with the preferences whenever they change.
        /// </summary>
        private List<string> monitorExcludeList;
        /// <summary>
        /// Sorted backing lists. The update methods change their items in place and then copy them
        /// into the matching observable collection.
        /// </summary>
        private List<ListViewItem> FavouritesList { get; set; }
        private List<ListViewItem> RecentDocumentsList { get; set; }
        private List<ListViewItem> CheckedOutList { get; set; }
        /// <summary>
        /// Holds only checked-out folders that are not IsChildOf another checked-out folder.
        /// CreateAwaitingAddListToDisplay uses it to group new files under the checked-out folder
        /// that holds them.
        /// </summary>
        private List<BrasaRio.Services.Models.ListViewItem> CheckedOutFoldersList { get; set; }
        /// <summary>
        /// Display rows built from AwaitingAddedFilesList by CreateAwaitingAddListToDisplay. Each
        /// row is a single file or a folder group.
        /// </summary>
        private List<ListViewItem> AwaitingAddedList { get; set; }
        private List<ListViewItem> SubscriptionList { get; set; }

        internal ObservableCollection<ListViewItem> Favourites { get; private set; }

        /// <summary>
        /// Collapse flags flip once for each TreeStateChangedRequested message. The root tree
        /// starts collapsed and the others start expanded (false).
        /// </summary>
        internal bool BrasarioTreeCollapsed { get; private set; }
        internal bool FavouritesTreeCollapsed { get; private set; }
        internal bool RecentsTreeCollapsed { get; private set; }
        internal bool CheckedOutTreeCollapsed { get; private set; }
        internal bool AwaitingAddDocumentsTreeCollapsed { get; private set; }
        internal bool SubscriptionsTreeCollapsed { get; private set; }
        internal ObservableCollection<ListViewItem> RecentDocuments { get; private set; }

        internal ObservableCollection<ListViewItem> RootFolders { get; set; }
        internal ObservableCollection<ListViewItem> CheckedOutCollection { get; set; }

        /// <summary>
        /// Total checked-out documents found by the last search. This includes documents inside
        /// checked-out folders and those beyond the list cap. ResetCollections sets it back to
        /// zero.
        /// </summary>
        internal int CheckedOutCounter { get; private set; }
        /// <summary>
        /// Number of locally changed checked-out documents. UpdateChangedCounter recomputes it from
        /// the list: one for each changed document entry plus each folder entry's own
        /// ChangedCounter.
        /// </summary>
        internal int ChangedCounter { get; private set; }

        internal ObservableCollection<ListViewItem> AwaitingAddDocuments { get; set; }
        /// <summary>
        /// Raw awaiting-add file descriptors. UpdateAwaitingAddList keeps them unique by IsEqualsTo
        /// and filters them by monitorExcludeList before they are grouped for display.
        /// </summary>
        internal List<MonitoredDocumentDescriptor> AwaitingAddedFilesList { get; set; }

        internal ObservableCollection<ListViewItem> Subscriptions { get; set; }

        /// <summary>
        /// The dialogs service is used only for the first dashboard refresh and is not stored.
        /// </summary>
        public LeftBarHelper(IFavoritesService favoritesService,
            IRecentDocumentsService recentDocumentsService, IMessageHub messageHub,
            IFoldersService foldersService, ISearchService searchService,
            IPreferencesService preferencesService, IContext context, ISubscriptionsService subscriptionsService,
            IFileSystemHelper fileSystemHelper, IContext contextLogin, IMonitoredDocumentsService monitoredDocumentsService,
            IRegexFilterHelper regexFilterHelper, IViewsService viewsService, ISharesService sharesService,
            IDialogsService dialogsService)
        {
            this.favoritesService = favoritesService;
            this.recentDocumentsService = recentDocumentsService;
            this.messageHub = messageHub;
            this.foldersService = foldersService;
            this.preferencesService = preferencesService;
            this.contextLogin = contextLogin;
            this.searchService = searchService;
            this.context = context;
            this.subscriptionsService = subscriptionsService;
            this.fileSystemHelper = fileSystemHelper;
            this.monitoredDocumentsService = monitoredDocumentsService;
            this.regexFilterHelper = regexFilterHelper;
            this.viewsService = viewsService;
            this.sharesService = sharesService;

            // Turns every LoadingTree raise into a StartedWork or FinishedWork hub message,
            // depending on InProgress.
            LoadingTree += (sender, args) => { messageHub.Publish(new CommonChangeRequest(args.InProgress ? CommonAction.StartedWork : CommonAction.FinishedWork)); };

            // Only the root tree starts collapsed; the other collapse flags keep their default of
            // false.
            BrasarioTreeCollapsed = true;
            // ObserveOnDispatcher runs each handler on the dispatcher, so all list and collection
            // edits below happen there. Each message flips only the flag that matches its
            // collection; any other collection value changes nothing.
            messageHub.Messages<TreeStateChangedRequested>().ObserveOnDispatcher()
                .Subscribe(e =>
                {
                    if (e.Collection == LeftBarCollection.Root)
                        BrasarioTreeCollapsed = !BrasarioTreeCollapsed;
                    if (e.Collection == LeftBarCollection.Favourites)
                        FavouritesTreeCollapsed = !FavouritesTreeCollapsed;
                    if (e.Collection == LeftBarCollection.RecentDocuments)
                        RecentsTreeCollapsed = !RecentsTreeCollapsed;
                    if (e.Collection == LeftBarCollection.CheckedOut)
                        CheckedOutTreeCollapsed = !CheckedOutTreeCollapsed;
                    if (e.Collection == LeftBarCollection.Subscriptions)
                        SubscriptionsTreeCollapsed = !SubscriptionsTreeCollapsed;
                    if (e.Collection == LeftBarCollection.AwaitingAdd)
                        AwaitingAddDocumentsTreeCollapsed = !AwaitingAddDocumentsTreeCollapsed;
                });

            // On reconnect everything is reloaded with refreshConnection set, which also brings
            // back the awaiting-add files. On disconnect the collections are emptied, a zero
            // indicator is published if needed, and views and shares are set to null so the next
            // lazy load request fetches them again.
            messageHub.Messages<ConnectionChanged>().ObserveOnDispatcher()
                .Subscribe(async e =>
                {
                    if (e.IsConnected)
                    {
                        // No reset is needed first: each full load assigns new lists and
                        // collections.
                        await RefreshDashboard(true, false);
                    }
                    else
                    {
                        ResetTime(true);
                        ResetCollections(true);
                        ResetChangedFilesIndicator();
                        PersonalViews = null;
                        SharedViews = null;
                        Shares = null;
                    }
                });

            // When ChangedObjects is null, the collection is fully reloaded from the server;
            // otherwise only the listed changes are applied. Root, AwaitingAdd and Shares are
            // always reloaded. Dashboard reloads everything except the awaiting-add files.
            messageHub.Messages<LeftBarUpdateRequest>().ObserveOnDispatcher()
                .Subscribe(async e =>
                {
                    switch (e.Collection)
                    {
                        case LeftBarCollection.Dashboard:
                            await RefreshDashboard(false, false);
                            break;
                        case LeftBarCollection.Subscriptions:
                            if (e.ChangedObjects == null)
                                await LoadSubscriptionsFromServer();
                            else UpdateSubscriptions(e.ChangedObjects);
                            break;
                        case LeftBarCollection.Favourites:
                            if (e.ChangedObjects == null)
                                await LoadFavouritesFromServer();
                            else UpdateFavouritesOrRecents(e.ChangedObjects, true);
                            FavouritesTreeCollapsed = true; //always close list after changes
                            break;
                        case LeftBarCollection.RecentDocuments:
                            if (e.ChangedObjects == null)
                                await LoadRecentDocumentsFromServer();
                            else UpdateFavouritesOrRecents(e.ChangedObjects, false);
                            break;
                        case LeftBarCollection.CheckedOut:
                            if (e.ChangedObjects == null)
                                await LoadCheckedOutFromServer();
                            else UpdateCheckedOutList(e.ChangedObjects);
                            break;
                        case LeftBarCollection.Root:
                            await LoadRootFoldersFromServer();
                            break;
                        case LeftBarCollection.AwaitingAdd:
                            await LoadAwaitingAddDocumentsFromServer();
                            break;
                        case LeftBarCollection.Shares:
                            await LoadShares();
                            break;
                    }
                });

            // Any ViewsChangeRequest reloads both view lists, whether or not they were already
            // loaded.
            messageHub.Messages<ViewsChangeRequest>().ObserveOnDispatcher().
                Subscribe(async e => await LoadViews());

            // Lazy loading: shares or views are fetched only if they have not been loaded yet.
            // This handler also receives the *Loaded actions this class publishes, and it ignores
            // them.
            messageHub.Messages<LeftBarChangeRequest>().ObserveOnDispatcher()
                .Subscribe(async e =>
                {
                    if (e.Action == LeftBarAction.LoadShares)
                    {
                        if (Shares == null) await LoadShares();
                    }
                    else if (e.Action == LeftBarAction.LoadViews)
                    {
                        if (PersonalViews == null || SharedViews == null)
                            await LoadViews();
                    }
                });

            // A left-bar refresh first empties the collections (the awaiting-add files stay,
            // because refreshConnection is false) and reloads the dashboard. Views and shares are
            // then reloaded one after another.
            messageHub.Messages<RefreshRequested>()
                .Where(e => e.RefreshTarget == RefreshPanels.LeftBarPanel || e.RefreshTarget == RefreshPanels.Both)
                .ObserveOnDispatcher().Subscribe(async e =>
                {
                    await RefreshDashboard(false, true);
                    await LoadViews();
                    await LoadShares();
                });

            // The monitoring check runs first and may reload the checked-out list using the old
            // sort flag. ReorderListsIfNeeded then re-sorts the lists when the listing style has
            // changed.
            messageHub.Messages<CommonChangeRequest>().ObserveOnDispatcher()
                .Where(e => e.Action == CommonAction.PreferencesChangeRequested).Subscribe(async e =>
                {
                    var preferences = await preferencesService.Load();
                    await RestartMonitoringIfNeeded(preferences);
                    ReorderListsIfNeeded(preferences);
                });

            // Changed documents update the checked-out entries. Added documents are split by
            // IsLocallyRemoved into files to add and files to remove, and renamed ones are also
            // removed. Existing documents reported as added are taken off the awaiting list. The
            // indicator is then published even if nothing matched.
            messageHub.Messages<FolderMonitorChanged>().ObserveOnDispatcher()
                .Subscribe(e =>
                {
                    if (e.ChangedDocuments?.Any() == true)
                    {
                        MarkChangedDocuments(e.ChangedDocuments);
                    }

                    if (e.AddedDocuments?.Any() == true)
                    {
                        UpdateAwaitingAddList(e.AddedDocuments.Where(x => !x.IsLocallyRemoved),
                            e.AddedDocuments.Where(x => x.IsLocallyRemoved), e.RenamedDocuments);
                    }

                    if (e.AddedExisistingDocuments?.Any() == true)
                    {
                        UpdateAwaitingAddList(null, e.AddedExisistingDocuments, null);
                    }

                    UpdateFileCounterIndicator();
                });

            // Preferences load on the thread pool and are not awaited, so until they arrive the
            // cached fields keep their defaults (sort flag false, default monitor mode, null
            // exclude list).
            Task.Run(async () => await LoadPreferences());

            // These handlers must be attached before the first refresh below. The *FromServer
            // methods raise the events with ?.Invoke, so with no handler attached the fetched data
            // would simply be dropped.
            RootFoldersLoaded +=
                (sender, args) => LoadRootFolders(args.Updated.BrowseResult, args.Updated.DefaultColumns, args.Updated.ShowEveryFolder);
            FavoritesListLoaded += (sender, args) => LoadFavourites(args.Updated);
            RecentsListLoaded += (sender, args) => LoadRecentDocuments(args.Updated);
            CheckedOutListLoaded += (sender, args) => LoadCheckedOut(args.Updated);
            AwaitingListLoaded += (sender, args) => LoadAwaitingAddDocuments(args.Updated);
            SubscriptionsLoaded += (sender, args) => LoadSubscriptions(args.Updated);

            // The first refresh runs only if the context is already connected; otherwise
            // ConnectionChanged starts it later.
            if (context.IsConnected) dialogsService.ExecuteInUIContext(async () => await RefreshDashboard(true, false));
        }

        /// <summary>
        /// If reset is set, the collections are emptied first. The five main loads then start
        /// together and are awaited as a group; the awaiting-add load is added only when
        /// refreshConnection is set. If any load throws, WhenAll rethrows and the indicator below
        /// is not published.
        /// </summary>
        private async Task RefreshDashboard(bool refreshConnection, bool reset)
        {
            if (reset)
            {
                ResetTime(refreshConnection);
                ResetCollections(refreshConnection);
            }
            var tasks = new List<Task>
            {
                LoadRootFoldersFromServer(),
                LoadFavouritesFromServer(),
                LoadRecentDocumentsFromServer(),
                LoadCheckedOutFromServer(),
                LoadSubscriptionsFromServer()
            };

            if (refreshConnection) tasks.Add(LoadAwaitingAddDocumentsFromServer());

            await Task.WhenAll(tasks);
            UpdateFileCounterIndicatorIfNeeded();
        }

        private void ResetTime(bool refreshConnection)
        {
        }

        /// <summary>
        /// Publishes a zero count only when something nonzero is showing. ChangedCounter and
        /// AddedCounter keep their values here.
        /// </summary>
        private void ResetChangedFilesIndicator()
        {
            if (ChangedCounter + AddedCounter > 0)
                messageHub.Publish(new FilesIndicatorCounterChanged {NumberOfFiles = 0});
        }

        /// <summary>
        /// The null checks cover collections that have never been loaded. The awaiting-add lists
        /// are cleared only together with refreshConnection, because RefreshDashboard reloads them
        /// only in that case; clearing them at other times would leave them empty.
        /// </summary>
        private void ResetCollections(bool refreshConnection)
        {
            RootFolders?.Clear();

            Favourites?.Clear();
            FavouritesList?.Clear();

            RecentDocuments?.Clear();
            RecentDocumentsList?.Clear();

            CheckedOutList?.Clear();
            CheckedOutCollection?.Clear();
            CheckedOutFoldersList?.Clear();
            CheckedOutCounter = 0;

            SubscriptionList?.Clear();
            Subscriptions?.Clear();

            if (refreshConnection)
            {
                AwaitingAddDocuments?.Clear();
                AwaitingAddedList?.Clear();
                AwaitingAddedFilesList?.Clear();
            }
        }

        /// <summary>
        /// Caches the three preference values that the rest of the class reads instead of reloading
        /// preferences.
        /// </summary>
        private async Task LoadPreferences()
        {
            var preferences = await preferencesService.Load();
            firstFoldersPreference = preferences.FolderFileListingStyle == ListingType.Separated;
            monitorPreference = preferences.OptionMonitorContents;
            monitorExcludeList = preferences.FileExtensionExcludeList;
        }

        /// <summary>
        /// Reacts to a change of monitor mode and then to a change of the exclude list. For
        /// example, going from DoNotMonitor to ChangesAndNewFiles reloads the checked-out list (now
        /// with checksum columns and local comparison) and then the awaiting-add files. Going back
        /// to DoNotMonitor clears the change marks and the awaiting list.
        /// </summary>
        private async Task RestartMonitoringIfNeeded(Preferences preferences)
        {
            if (preferences.OptionMonitorContents != monitorPreference)
            {
                // The old mode is captured before overwriting, because leaving DoNotMonitor needs a
                // fresh checked-out load to get checksum columns.
                var wasMonitorNone = monitorPreference == OptionMonitorContentsType.DoNotMonitor;
                monitorPreference = preferences.OptionMonitorContents;
                switch (preferences.OptionMonitorContents)
                {
                    case OptionMonitorContentsType.DoNotMonitor:
                        ClearLocallyChangedMarks();
                        ClearAwaitingAddCollection();
                        break;
                    case OptionMonitorContentsType.ChangesToCheckedOutFilesOnly:
                        // Moving from ChangesAndNewFiles to ChangesToCheckedOutFilesOnly drops the
                        // awaiting-add list, since new files are then not tracked.
                        if (wasMonitorNone) await LoadCheckedOutFromServer();
                        else ClearAwaitingAddCollection();
                        break;
                    case OptionMonitorContentsType.ChangesAndNewFiles:
                        if (wasMonitorNone) await LoadCheckedOutFromServer();
                        await LoadAwaitingAddDocumentsFromServer();
                        break;
                }

                // Published after every mode change. After a switch to DoNotMonitor both counters
                // are zero, so the indicator shows 0.
                UpdateFileCounterIndicator();
            }

            // Runs independently of the mode check, so a change of both mode and exclude list to
            // ChangesAndNewFiles loads the awaiting-add files twice. In other modes the reload
            // returns without doing anything.
            if (MonitorExcludeListIsChanged(preferences.FileExtensionExcludeList))
            {
                // A new List is made, so the cached patterns are a separate instance from the
                // preferences object's list.
                monitorExcludeList = new List<string>(preferences.FileExtensionExcludeList);
                await LoadAwaitingAddDocumentsFromServer();
            }
        }

        /// <summary>
        /// Compares the two lists as unordered multisets. A null list and an empty list count as
        /// different, because null?.Count is null and not 0. For example, ["tmp","bak"] and
        /// ["bak","tmp"] are equal, but ["tmp","tmp"] and ["tmp"] differ by count. Two null lists
        /// are equal.
        /// </summary>
        private bool MonitorExcludeListIsChanged(List<string> preferencesExcludeList)
        {
            if (monitorExcludeList?.Count != preferencesExcludeList?.Count) return true;
            if (monitorExcludeList != null && preferencesExcludeList != null)
            {
                return !monitorExcludeList.OrderBy(t => t)
                    .SequenceEqual(preferencesExcludeList.OrderBy(t => t));
            }
            return false;
        }

        /// <summary>
        /// Each entry is cast to CheckedOutListViewItem; LoadCheckedOut and MarkChangedDocuments
        /// create only that type. CheckedOutList must already be loaded, since it is used without a
        /// null check. Folder entries keep their own ChangedCounter values.
        /// </summary>
        private void ClearLocallyChangedMarks()
        {
            CheckedOutList.ForEach(c => ((CheckedOutListViewItem) c).IsChangedLocally = false);
            UpdateCollection(CheckedOutCollection, CheckedOutList);
            ChangedCounter = 0;
            messageHub.Publish(new LeftBarChangeRequest {Action = LeftBarAction.CheckedOutLoaded});
        }

        /// <summary>
        /// AwaitingAddDocuments is set to null rather than cleared, so a listener that reads it
        /// after AwaitingAddDocumentsLoaded gets null.
        /// </summary>
        private void ClearAwaitingAddCollection()
        {
            AwaitingAddedList?.Clear();
            AwaitingAddedFilesList?.Clear();
            AwaitingAddDocuments = null;
            AddedCounter = 0;
            messageHub.Publish(new LeftBarChangeRequest {Action = LeftBarAction.AwaitingAddDocumentsLoaded});
        }

        /// <summary>
        /// Runs only when the Separated listing style has flipped. Favourites, checked-out items
        /// and subscriptions are re-sorted and copied back into their existing collections if those
        /// collections have items. Recent documents are never sorted, so they keep the order in
        /// which they were loaded.
        /// </summary>
        private void ReorderListsIfNeeded(Preferences preferences)
        {
            var firstFolders = preferences.FolderFileListingStyle == ListingType.Separated;
            if (firstFoldersPreference != firstFolders)
            {
                firstFoldersPreference = firstFolders;
                if (Favourites?.Any() == true)
                {
                    SortList(FavouritesList);
                    UpdateCollection(Favourites, FavouritesList);
                }

                if (CheckedOutCollection?.Any() == true)
                {
                    SortList(CheckedOutList);
                    UpdateCollection(CheckedOutCollection, CheckedOutList);
                }

                if (Subscriptions?.Any() == true)
                {
                    SortList(SubscriptionList);
                    UpdateCollection(Subscriptions, SubscriptionList);
                }
            }
        }

        /// <summary>
        /// The server removal runs first. If it throws, the local favourites stay as they are;
        /// otherwise each removed path is applied as an IsRemoved change.
        /// </summary>
        internal async Task RemoveFavorite(List<ObjectDescriptor> favorite)
        {
            await favoritesService.RemoveItems(favorite);
            var changedList = new List<ChangedItem>();
            favorite.ForEach(f => changedList.Add(new ChangedItem { Path = f.Path, IsRemoved = true }));
            UpdateFavouritesOrRecents(changedList, true);
        }

        /// <summary>
        /// Skipped while disconnected. The root columns are fetched before the browse because the
        /// browse criteria must include them. The browse itself runs on the thread pool.
        /// </summary>
        private async Task LoadRootFoldersFromServer()
        {
            if (!context.IsConnected) return;
            LoadingTree?.Invoke(this, new LoadingTreeEventArgs(LeftBarCollection.Root, true));
            var showEveryFolder = await contextLogin.ShowEveryFolder();

            var defaultColumns = await foldersService.Columns(new ObjectDescriptor { Path = ObjectDescriptors.Root.Path });
            var browseResult = await Task.Run(() =>
                foldersService.Browse(new BrowseCriteria { Path = ObjectDescriptors.Root.Path, Columns = defaultColumns }));

            LoadingTree?.Invoke(this, new LoadingTreeEventArgs(LeftBarCollection.Root, false));
            RootFoldersLoaded?.Invoke(this, new UpdateEventArgs<(ListView BrowseResult, List<ITagDescriptor> DefaultColumns, bool ShowEveryFolder)>(
                (browseResult, defaultColumns, showEveryFolder)));
        }

        /// <summary>
        /// Builds the root entries in this order: Contents, Home and Trash sorted by path; then the
        /// configuration folder, if present; then every other folder sorted by path. If
        /// ShowEveryFolder is on and both Home and Trash are present, copies named with the
        /// localized "all" prefix are inserted at positions 3 and 4, which places them after the
        /// first three entries.
        /// </summary>
        private void LoadRootFolders(ListView browseResult, List<ITagDescriptor> defaultColumns, bool showEveryFolder)
        {
            LoadingTree?.Invoke(this, new LoadingTreeEventArgs(LeftBarCollection.Root, true));
            List<ListViewItem> rootFoldersList = new List<ListViewItem>();
            // A new collection is assigned even when the browse result is null, which leaves the
            // root tree empty.
            RootFolders = new ObservableCollection<ListViewItem>();

            if (browseResult != null && defaultColumns != null)
            {
                rootFoldersList.AddRange(browseResult.Items.Where(f =>
                        f.Path == ObjectDescriptors.Contents.Path ||
                        f.Path == ObjectDescriptors.Home.Path ||
                        f.Path == ObjectDescriptors.Trash.Path)
                    .OrderBy(f => f.Path).Select(f => new ListViewItem
                    {
                        Name = f.Name,
                        IsCheckedOut = f.IsCheckedOut,
                        Path = f.Path,
                        IsAdminFolder = f.IsAdminFolder,
                        BackgroundColor = f.BackgroundColor,
                        ForegroundColor = f.ForegroundColor,
                        CheckedOutToMe = f.CheckedOutToMe
                    }));

                BrasaRio.Services.Models.ListViewItem adminConfigFolder = browseResult.Items.FirstOrDefault(f => f.Path == ObjectDescriptors.BrasaRioConfig.Path);
                if (adminConfigFolder != null)
                {
                    rootFoldersList.Add(new ListViewItem
                    {
                        Name = adminConfigFolder.Name,
                        IsCheckedOut = adminConfigFolder.IsCheckedOut,
                        Path = adminConfigFolder.Path,
                        IsAdminFolder = adminConfigFolder.IsAdminFolder,
                        BackgroundColor = adminConfigFolder.BackgroundColor,
                        ForegroundColor = adminConfigFolder.ForegroundColor,
                        CheckedOutToMe = adminConfigFolder.CheckedOutToMe
                    });
                }

                browseResult.Items.Where(i => rootFoldersList.All(f => f.Path != i.Path))
                    .OrderBy(i => i.Path)
                    .ToList()
                    .ForEach(f => rootFoldersList.Add(new ListViewItem
                    {
                        Name = f.Name,
                        IsCheckedOut = f.IsCheckedOut,
                        Path = f.Path,
                        IsAdminFolder = f.IsAdminFolder,
                        BackgroundColor = f.BackgroundColor,
                        ForegroundColor = f.ForegroundColor,
                        CheckedOutToMe = f.CheckedOutToMe
                    }));
                rootFoldersList.ForEach(f => RootFolders.Add(f));

                // Home and Trash are found by display name here, whereas the first group above is
                // chosen by path.
                ListViewItem trash = RootFolders.FirstOrDefault(f => f?.Name == "Trash");
                ListViewItem home = RootFolders.FirstOrDefault(f => f?.Name == "Home");
                if (showEveryFolder && trash != null && home != null)
                {
                    var newHome = new ListViewItemElement(home)
                    {
                        Name = CoreTerms.LeftBarHelper_Text_All + home.Name
                    };
                    RootFolders.Insert(3, newHome);
                    var newTrash = new ListViewItemElement(trash)
                    {
                        Name = CoreTerms.LeftBarHelper_Text_All + trash.Name
                    };
                    RootFolders.Insert(4, newTrash);
                }

            }

            // Published whether or not the browse returned data.
            messageHub.Publish(new LeftBarChangeRequest { Action = LeftBarAction.RootFoldersLoaded });
            LoadingTree?.Invoke(this, new LoadingTreeEventArgs(LeftBarCollection.Root, false));
        }

        /// <summary>
        /// The busy signal raised here is closed by LoadFavourites, which raises its own start and
        /// finish.
        /// </summary>
        private async Task LoadFavouritesFromServer()
        {
            LoadingTree?.Invoke(this, new LoadingTreeEventArgs(LeftBarCollection.Favourites, true));
            var favouritesResult = await favoritesService.List();
            FavoritesListLoaded?.Invoke(this, new UpdateEventArgs<List<Favorite>>(favouritesResult));
        }

        /// <summary>
        /// A null result produces an empty, sorted list. Only name, path and checked-out state are
        /// copied over.
        /// </summary>
        private void LoadFavourites(List<Favorite> favouritesResult)
        {
            LoadingTree?.Invoke(this, new LoadingTreeEventArgs(LeftBarCollection.Favourites, true));
            FavouritesList = new List<ListViewItem>();
            Favourites = new ObservableCollection<ListViewItem>();

            favouritesResult?.ForEach(f => FavouritesList.Add(new ListViewItem
            {
                Name = f.Name,
                IsCheckedOut = f.IsCheckedOut,
                Path = f.Path
            }));
            SortList(FavouritesList);
            FavouritesList.ForEach(f => Favourites.Add(f));

            messageHub.Publish(new LeftBarChangeRequest { Action = LeftBarAction.FavouritesLoaded });
            LoadingTree?.Invoke(this, new LoadingTreeEventArgs(LeftBarCollection.Favourites, false));
        }

        /// <summary>
        /// Applies ChangedItems to favourites or recents. Items whose path matches an IsRemoved
        /// change are removed. If a change has the same path with a different name or checkout
        /// state, or moves an ancestor path (its NewPath is set and the item path starts with its
        /// Path), each item takes the first matching change. Added items are appended and the list
        /// re-sorted for favourites, or put at the front for recents. The collection is refilled
        /// only if something changed.
        /// </summary>
        private void UpdateFavouritesOrRecents(List<ChangedItem> changedObjects, bool forFavourites)
        {
            var favouriteCollection = forFavourites ? Favourites : RecentDocuments;
            var listToUpdate = forFavourites ? FavouritesList : RecentDocumentsList;
            if (favouriteCollection != null && listToUpdate != null)
            {
                List<ListViewItem> removedItems = listToUpdate.Where(o => changedObjects.Any(f => f.IsRemoved && f.Path == o.Path)).ToList();
                List<ChangedItem> addedItems = changedObjects.Where(c => c.IsAdded).ToList();
                // This flag is true when anything was removed or added, and it triggers a display
                // refresh.
                bool addedOrRemoved = removedItems.Any() || addedItems.Any();

                removedItems.ForEach(f => listToUpdate.Remove(f));

                // For example, the item /a/b/doc.txt matches a change with Path /a/b and NewPath
                // /x/b, and ChangeItemPath turns it into /x/b/doc.txt.
                var hasChanges = changedObjects.Any(c => listToUpdate.Any(f => (f.Path == c.Path && (f.Name != c.NewName || c.IsCheckedOut != f.IsCheckedOut)) || (f.Path.StartsWith(c.Path.ToString()) && !string.IsNullOrEmpty(c.NewPath))));
                if (hasChanges)
                {
                    foreach (ListViewItem item in listToUpdate)
                    {
                        var actual = changedObjects.FirstOrDefault(c => item.Path == c.Path || (!string.IsNullOrEmpty(c.NewPath) && item.Path.StartsWith(c.Path.ToString())));

                        if (actual != null)
                        {
                            // The checkout state is applied only when the change carries one.
                            // ChangeItemPath always overwrites IsReadOnly with the change's value.
                            if (actual.IsCheckedOut.HasValue)
                            {
                                item.IsCheckedOut = actual.IsCheckedOut.Value;
                            }

                            ChangeItemPath(actual, item);
                        }
                    }
                }

                if (addedItems.Any())
                {
                    // New entries take the change's NewName as their display name. A missing
                    // checkout state counts as false.
                    IEnumerable<ListViewItemElement> itemsToAdd = addedItems.Select(i => new ListViewItemElement { Path = i.Path, Name = i.NewName, IsReadOnly = i.IsReadOnly, IsCheckedOut = i.IsCheckedOut ?? false });
                    listToUpdate.InsertRange(forFavourites ? listToUpdate.Count : 0, itemsToAdd);
                    if (forFavourites)
                        SortList(listToUpdate);
                }

                if (addedOrRemoved || hasChanges)
                {
                    UpdateCollection(favouriteCollection, listToUpdate);
                }
            }
        }

        /// <summary>
        /// Drops entries whose change is a removal or says IsCheckedOut false. Renames are detected
        /// only on an exact path match, but once one is found UpdateChangedItems also applies
        /// ancestor moves. ChangedCounter is recomputed only when entries were removed.
        /// CheckedOutList must already be loaded.
        /// </summary>
        private void UpdateCheckedOutList(List<ChangedItem> changedItems)
        {
            var removedItems = CheckedOutList.RemoveAll(i => changedItems.Any(c => i.Path == c.Path && (c.IsRemoved || (c.IsCheckedOut != null && !c.IsCheckedOut.Value))));
            var hasInternalChanges = changedItems.Any(c => CheckedOutList.Any(f => f.Path == c.Path && (f.Name != c.NewName || !string.IsNullOrEmpty(c.NewPath))));
            if (hasInternalChanges)
            {
                UpdateChangedItems(CheckedOutList, changedItems);
            }

            if (removedItems > 0 || hasInternalChanges)
                UpdateCollection(CheckedOutCollection, CheckedOutList);
            if (removedItems > 0)
                UpdateChangedCounter();
        }

        /// <summary>
        /// Removals here depend only on IsRemoved. The collection is refilled directly and the list
        /// is not re-sorted after a rename. SubscriptionList and Subscriptions must already be
        /// loaded.
        /// </summary>
        private void UpdateSubscriptions(List<ChangedItem> changedItems)
        {
            var removedItems = SubscriptionList.RemoveAll(i => changedItems.Any(c => i.Path == c.Path && c.IsRemoved));
            var hasInternalChanges = changedItems.Any(c => SubscriptionList.Any(f => f.Path == c.Path && (f.Name != c.NewName || !string.IsNullOrEmpty(c.NewPath))));
            if (hasInternalChanges)
            {
                UpdateChangedItems(SubscriptionList, changedItems);
            }

            if (removedItems > 0 || hasInternalChanges)
            {
                Subscriptions.Clear();
                SubscriptionList.ForEach(f => Subscriptions.Add(f));
            }
        }

        /// <summary>
        /// Each item takes the first change that either has its exact path, or has a NewPath and a
        /// Path the item's path starts with, so moving a folder carries its descendants along.
        /// </summary>
        private void UpdateChangedItems(List<ListViewItem> listToUpdate, List<ChangedItem> changedItems)
        {
            foreach (ListViewItem item in listToUpdate)
            {
                var actual = changedItems.FirstOrDefault(c =>
                    c.Path == item.Path || (item.Path.StartsWith(c.Path.ToString()) && !string.IsNullOrEmpty(c.NewPath)));
                if (actual != null)
                {
                    ChangeItemPath(actual, item);
                }
            }
        }

        /// <summary>
        /// The move is plain text replacement of the old path with the new one inside the item's
        /// path string. A change with an empty NewPath or NewName leaves that part as it is, but
        /// IsReadOnly is always copied.
        /// </summary>
        private void ChangeItemPath(ChangedItem change, ListViewItem item)
        {
            if (!string.IsNullOrEmpty(change.NewPath))
            {
                item.Path = new DavPath(item.Path.ToString().Replace(change.Path.ToString(), change.NewPath));
            }
            if (!string.IsNullOrEmpty(change.NewName))
            {
                item.Name = change.NewName;
            }
            item.IsReadOnly = change.IsReadOnly;
        }

        /// <summary>
        /// Unlike the other loads, this one neither checks the connection nor raises LoadingTree
        /// before the fetch.
        /// </summary>
        private async Task LoadRecentDocumentsFromServer()
        {
            var recentResult = await recentDocumentsService.List();
            RecentsListLoaded?.Invoke(this, new UpdateEventArgs<List<ObjectListItem>>(recentResult));
        }


        /// <summary>
        /// Recent documents are not sorted, so they keep the service's order. Null gives an empty
        /// list.
        /// </summary>
        private void LoadRecentDocuments(List<ObjectListItem> recentResult)
        {
            LoadingTree?.Invoke(this, new LoadingTreeEventArgs(LeftBarCollection.RecentDocuments, true));

            RecentDocumentsList = new List<ListViewItem>();
            RecentDocuments = new ObservableCollection<ListViewItem>();

            recentResult?.ForEach(f => RecentDocumentsList.Add(new ListViewItem
            {
                Name = f.Name,
                IsCheckedOut = f.IsCheckedOut,
                Path = f.Path
            }));
            RecentDocumentsList.ForEach(f => RecentDocuments.Add(f));

            LoadingTree?.Invoke(this, new LoadingTreeEventArgs(LeftBarCollection.RecentDocuments, false));
            messageHub.Publish(new LeftBarChangeRequest { Action = LeftBarAction.RecentDocumentsLoaded });
        }

        /// <summary>
        /// Searches the Contents scope for every object whose checked-out-user tag equals the
        /// current user name. The display name is always requested. When monitoring is on, checksum
        /// and last-modified columns are added so LoadCheckedOut can compare local copies. The
        /// search runs on the thread pool.
        /// </summary>
        private async Task LoadCheckedOutFromServer()
        {
            if (!context.IsConnected) return;
            LoadingTree?.Invoke(this, new LoadingTreeEventArgs(LeftBarCollection.CheckedOut, true));

            SearchCriteria searchCriteria = new SearchCriteria
            {
                Scope = ObjectDescriptors.Contents,
                Type = SearchType.All,
                Conditions = new List<ISearchCondition>
                {
                    new UserSearchCondition
                    {
                        Tag=new TagDescriptor{Name="checked-out-user", Namespace = "BRASARIO:"},
                        Value = context.UserName
                    }
                },
                Columns = new List<ITagDescriptor>
                {
                    new TagDescriptor { Namespace = "DAV:", Name = "displayname" }
                }
            };
            if (monitorPreference != OptionMonitorContentsType.DoNotMonitor)
            {
                searchCriteria.Columns.AddRange(new List<TagDescriptor> {
                    new TagDescriptor {Namespace = "BRASARIO:", Name = "checksum"},
                    new TagDescriptor {Namespace = "DAV:", Name = "getlastmodified"}
                });
            }
            var searchResult = await Task.Run(() => searchService.Search(searchCriteria));

            LoadingTree?.Invoke(this, new LoadingTreeEventArgs(LeftBarCollection.CheckedOut, false));
            CheckedOutListLoaded?.Invoke(this, new UpdateEventArgs<SearchResult>(searchResult));
        }

        /// <summary>
        /// Builds the checked-out entries from the search. Items that are IsChildOf a checked-out
        /// folder are folded into that folder's entry, which gets document and changed counts. For
        /// example, /a (folder), /a/x.doc, /a/y.doc and /z.doc with x changed give entry /a (2
        /// checked out, 1 changed) and entry /z.doc; ChangedCounter is 1 and CheckedOutCounter is
        /// 3.
        /// </summary>
        private void LoadCheckedOut(SearchResult searchResult)
        {
            LoadingTree?.Invoke(this, new LoadingTreeEventArgs(LeftBarCollection.CheckedOut, true));

            CheckedOutList = new List<ListViewItem>();
            CheckedOutFoldersList = new List<BrasaRio.Services.Models.ListViewItem>();
            CheckedOutCollection = new ObservableCollection<ListViewItem>();

            if (searchResult?.SearchResults?.Items != null)
            {
                List<BrasaRio.Services.Models.ListViewItem> checkedOutFolders = searchResult.SearchResults.Items.Where(i => i.Type != ObjectType.Document).ToList();
                // Keeps only the outermost folders. If both /a and /a/b are checked out and /a/b
                // IsChildOf /a, only /a is kept.
                CheckedOutFoldersList.AddRange(checkedOutFolders.Where(folder =>
                    !checkedOutFolders.Any(folder.IsChildOf)));
                var changedFiles = new List<BrasaRio.Services.Models.ListViewItem>();
                // Local comparison happens only while monitoring, and only for documents whose
                // local copy exists.
                if (monitorPreference != OptionMonitorContentsType.DoNotMonitor)
                {
                    foreach (var item in searchResult.SearchResults.Items.Where(x => x.Type == ObjectType.Document))
                    {
                        var localName = fileSystemHelper.LocalName(item);
                        var fileCheck = fileSystemHelper.CheckFile(localName);
                        if (fileCheck.Exists && FileIsLocallyChanged(localName, fileCheck, item.Tags))
                        {
                            changedFiles.Add(item);
                        }
                    }
                }
                foreach (var item in searchResult.SearchResults.Items)
                {
                    if (checkedOutFolders.Any(folder => item.IsChildOf(folder)))
                    {
                        continue;
                    }
                    var listItem = new CheckedOutListViewItem
                    {
                        Path = item.Path,
                        Name = item.Name,
                        IsCheckedOut = true
                    };
                    if (item.Type == ObjectType.Document)
                    {
                        listItem.IsChangedLocally = changedFiles.Contains(item);
                    }
                    else
                    {
                        listItem.CheckedOutCounter = searchResult.SearchResults.Items.Count(x => x.Type == ObjectType.Document && x.IsChildOf(item));
                        listItem.ChangedCounter = changedFiles.Count(x => x.IsChildOf(item));
                    }

                    CheckedOutList.Add(listItem);

                    // The cap is applied before sorting, so the entries kept are the first ones in
                    // search-result order.
                    if (CheckedOutList.Count >= CheckOutList_MaxCount) break;
                }

                SortList(CheckedOutList);
                CheckedOutList.ForEach(i => CheckedOutCollection.Add(i));

                // Both totals cover every search result, including entries past the cap.
                ChangedCounter = changedFiles.Count;
                CheckedOutCounter = searchResult.SearchResults.Items.Count(x => x.Type == ObjectType.Document);
            }

            LoadingTree?.Invoke(this, new LoadingTreeEventArgs(LeftBarCollection.CheckedOut, false));
            messageHub.Publish(new LeftBarChangeRequest { Action = LeftBarAction.CheckedOutLoaded });
        }

        /// <summary>
        /// Awaiting-add documents are loaded only in ChangesAndNewFiles mode. In other modes the
        /// current list stays as it is and LoadingTree is not raised.
        /// </summary>
        private async Task LoadAwaitingAddDocumentsFromServer()
        {
            if (!context.IsConnected) return;
            // Awaiting-add documents exist only in ChangesAndNewFiles mode; in other modes the current
            // list is left unchanged.
            if (monitorPreference == OptionMonitorContentsType.ChangesAndNewFiles)
            {
                LoadingTree?.Invoke(this, new LoadingTreeEventArgs(LeftBarCollection.AwaitingAdd, true));
                var awaitingDocuments = await Task.Run(() => monitoredDocumentsService.ListAwaitingAddDocuments());

                AwaitingListLoaded?.Invoke(this, new UpdateEventArgs<List<MonitoredDocumentDescriptor>>(awaitingDocuments));
                LoadingTree?.Invoke(this, new LoadingTreeEventArgs(LeftBarCollection.AwaitingAdd, false));
            }
        }

        /// <summary>
        /// A null result changes nothing. A list is merged into AwaitingAddedFilesList as
        /// additions, without clearing it; entries already present are skipped by IsEqualsTo.
        /// </summary>
        private void LoadAwaitingAddDocuments(List<MonitoredDocumentDescriptor> awaitingDocuments)
        {
            if (awaitingDocuments != null)
            {
                LoadingTree?.Invoke(this, new LoadingTreeEventArgs(LeftBarCollection.AwaitingAdd, true));
                UpdateAwaitingAddList(awaitingDocuments, null, null);
                LoadingTree?.Invoke(this, new LoadingTreeEventArgs(LeftBarCollection.AwaitingAdd, false));
            }
        }

        /// <summary>
        /// Builds display rows from AwaitingAddedFilesList. Files from a new folder are grouped
        /// under one AwaitingAddNewFolderItem for that parent, which holds a count and the files.
        /// Files IsChildOf a checked-out folder are grouped under an AwaitingAddFolderItem that
        /// holds only a count. All other files get a row of their own. For example, two files in
        /// new folder /n and one under checked-out /a give rows /n (2, two files) and /a (1).
        /// </summary>
        private void CreateAwaitingAddListToDisplay()
        {
            AwaitingAddedList = new List<ListViewItem>();
            foreach (var file in AwaitingAddedFilesList)
            {
                if (file.IsFromNewFolder && file.NewFolderParent != null)
                {
                    // The type check means a group is reused only when the matching row is already
                    // a new-folder group. Otherwise a fresh group row is added.
                    if (!(AwaitingAddedList.FirstOrDefault(x =>
                            x.IsEqualsTo(file.NewFolderParent)) is AwaitingAddNewFolderItem awaitingAddNewFolderItem))
                    {
                        awaitingAddNewFolderItem = new AwaitingAddNewFolderItem
                        {
                            Path = file.NewFolderParent.Path,
                            Name = file.NewFolderParent.Name,
                            AddedCounter = 1,
                            Files = new List<ObjectDescriptor>()
                        };
                        AwaitingAddedList.Add(awaitingAddNewFolderItem);
                    }
                    else
                    {
                        awaitingAddNewFolderItem.AddedCounter++;
                    }
                    awaitingAddNewFolderItem.Files.Add(file);
                }
                else
                {
                    var parentFolder = CheckedOutFoldersList?.FirstOrDefault(x => file.IsChildOf(x));
                    if (parentFolder != null)
                    {
                        if (!(AwaitingAddedList.FirstOrDefault(x =>
                                x.IsEqualsTo(parentFolder)) is AwaitingAddFolderItem awaitingAddFolderItem))
                        {
                            awaitingAddFolderItem = new AwaitingAddFolderItem
                            {
                                Path = parentFolder.Path,
                                Name = parentFolder.Name,
                                AddedCounter = 1
                            };
                            AwaitingAddedList.Add(awaitingAddFolderItem);
                        }
                        else
                        {
                            awaitingAddFolderItem.AddedCounter++;
                        }
                    }
                    else AwaitingAddedList.Add(new ListViewItem { Path = file.Path, Name = file.Name });
                }
            }
        }

        /// <summary>
        /// Does nothing unless both the pattern list and the file list have items. Blank patterns
        /// are skipped, and the rest are converted by regexFilterHelper. Matching files are removed
        /// from AwaitingAddedFilesList itself, not only from the display.
        /// </summary>
        private void FilterAwaitingAddFilesList()
        {
            if (monitorExcludeList?.Any() == true && (AwaitingAddedFilesList?.Any() == true))
            {
                var documentFilter = monitorExcludeList.Where(f => !string.IsNullOrEmpty(f))
                    .Select(f => regexFilterHelper.FilterStringToRegex(f)).ToList();
                if (documentFilter.Any())
                {
                    AwaitingAddedFilesList.RemoveAll(d => !IsNotExcluded(d.Path.ToString(), documentFilter));
                }
            }
        }

        /// <summary>
        /// Only the name part returned by DocumentName is tested. With an empty pattern list every
        /// file passes.
        /// </summary>
        private bool IsNotExcluded(string path, List<System.Text.RegularExpressions.Regex> exclusionPatterns)
        {
            var documentName = fileSystemHelper.DocumentName(path);
            return exclusionPatterns.All(r => !r.IsMatch(documentName));
        }

        /// <summary>
        /// A checksum tag, when present, decides the result through a comparison with the local
        /// file. Otherwise BRASARIO:file-modified, falling back to DAV:getlastmodified, is used
        /// only if it is a DateTime. A local time of 10:05 against a server time of 10:00 counts as
        /// changed. With neither tag the file counts as unchanged.
        /// </summary>
        private bool FileIsLocallyChanged(string localName, CheckFileResult fileCheck, List<Services.Models.Tags.TagValue> tagValues)
        {
            bool isChanged = false;
            var checksum = tagValues.FirstOrDefault(t => t.Id == "BRASARIO:checksum")?.Value?.ToString();
            if (!string.IsNullOrEmpty(checksum))
            {
                isChanged = fileSystemHelper.DocumentChecksumIsChanged(localName, checksum);
            }
            else if ((tagValues.FirstOrDefault(p => p.Id == "BRASARIO:file-modified")?.Value ?? tagValues.FirstOrDefault(p => p.Id == "DAV:getlastmodified")?.Value) is DateTime lastModified)
            {
                isChanged = fileCheck.LastModified > lastModified;
            }
            return isChanged;
        }

        /// <summary>
        /// Each changed document either updates the entry that equals it or contains it (by
        /// IsChildOf), or is added as a new entry named from its path. A folder entry's
        /// ChangedCounter rises for every matching document, even if the document is reported as
        /// unchanged. After additions the list is re-sorted and trimmed from the end down to the
        /// cap. The final ChangedCounter comes from UpdateChangedCounter below.
        /// </summary>
        private void MarkChangedDocuments(List<ChangedDocumentDescriptor> changedDocuments)
        {
            bool addedItem = false;
            // Monitor messages can arrive before the first checked-out load, so the list is
            // created on demand.
            CheckedOutList ??= new List<ListViewItem>();
            foreach (var document in changedDocuments)
            {
                if (!(CheckedOutList.FirstOrDefault(listItem => document.IsEqualsTo(listItem) || document.IsChildOf(listItem)) is CheckedOutListViewItem checkedOutDocument))
                {
                    CheckedOutList.Add(new CheckedOutListViewItem
                    {
                        Path = document.Path,
                        Name = fileSystemHelper.DocumentName(document.Path.ToString()),
                        IsCheckedOut = true,
                        IsChangedLocally = document.IsLocallyChanged
                    });
                    if (document.IsLocallyChanged)
                    {
                        ChangedCounter++;
                    }
                    addedItem = true;
                    continue;
                }
                if (checkedOutDocument.Type == ObjectType.Document)
                {
                    checkedOutDocument.IsChangedLocally = document.IsLocallyChanged;
                }
                else
                {
                    checkedOutDocument.ChangedCounter++;
                }
            }
            if (addedItem)
            {
                SortList(CheckedOutList);
                while (CheckedOutList.Count > CheckOutList_MaxCount)
                {
                    CheckedOutList.RemoveAt(CheckedOutList.Count - 1);
                }
            }
            UpdateCollection(CheckedOutCollection, CheckedOutList);
            UpdateChangedCounter();
            messageHub.Publish(new LeftBarChangeRequest { Action = LeftBarAction.CheckedOutLoaded });
        }

        /// <summary>
        /// Only CheckedOutListViewItem entries count. A changed document counts as one and a folder
        /// adds its own ChangedCounter, so a changed document plus a folder with 2 gives 3. The
        /// indicator is published only while monitoring is on.
        /// </summary>
        private void UpdateChangedCounter()
        {
            ChangedCounter = CheckedOutList?.OfType<CheckedOutListViewItem>().Sum(item => item.Type == ObjectType.Document ? item.IsChangedLocally ? 1 : 0 : item.ChangedCounter) ?? 0;
            UpdateFileCounterIndicatorIfNeeded();
        }

        /// <summary>
        /// Order matters: new files are added (duplicates skipped), then renamed and removed
        /// entries are taken out, then the exclude patterns filter the list, and only then are rows
        /// grouped, sorted and published. AddedCounter counts files, not rows: three files in two
        /// rows give 3.
        /// </summary>
        private void UpdateAwaitingAddList(IEnumerable<MonitoredDocumentDescriptor> documentsToAdd,
            IEnumerable<ObjectDescriptor> documentsToRemove,
            IEnumerable<MonitoredDocumentDescriptor> documentsToRename)
        {
            AwaitingAddedFilesList ??= new List<MonitoredDocumentDescriptor>();
            if (documentsToAdd != null)
                AwaitingAddedFilesList.AddRange(documentsToAdd.Where(file => !AwaitingAddedFilesList.Any(file.IsEqualsTo)));
            if (documentsToRename != null)
                AwaitingAddedFilesList.RemoveAll(file => documentsToRename.Any(file.IsEqualsTo));
            if (documentsToRemove != null)
                AwaitingAddedFilesList.RemoveAll(file => documentsToRemove.Any(file.IsEqualsTo));

            FilterAwaitingAddFilesList();
            CreateAwaitingAddListToDisplay();
            SortList(AwaitingAddedList);

            // A new collection instance is assigned every time, so listeners must read the
            // property again after AwaitingAddDocumentsLoaded.
            AwaitingAddDocuments = new ObservableCollection<ListViewItem>();
            UpdateCollection(AwaitingAddDocuments, AwaitingAddedList);

            AddedCounter = AwaitingAddedFilesList.Count;
            messageHub.Publish(new LeftBarChangeRequest { Action = LeftBarAction.AwaitingAddDocumentsLoaded });
        }

        /// <summary>
        /// Publishes the sum of ChangedCounter and AddedCounter, whatever the monitor mode.
        /// </summary>
        private void UpdateFileCounterIndicator()
        {
            messageHub.Publish(new FilesIndicatorCounterChanged { NumberOfFiles = ChangedCounter + AddedCounter });
        }

        private void UpdateFileCounterIndicatorIfNeeded()
        {
            if (monitorPreference != OptionMonitorContentsType.DoNotMonitor)
            {
                UpdateFileCounterIndicator();
            }
        }

        /// <summary>
        /// Like recents, this skips the connection check and does not raise LoadingTree before the
        /// fetch.
        /// </summary>
        private async Task LoadSubscriptionsFromServer()
        {
            var subscriptions = await subscriptionsService.List();
            SubscriptionsLoaded?.Invoke(this, new UpdateEventArgs<List<NamedObjectDescriptor>>(subscriptions));
        }

        /// <summary>
        /// A null result gives an empty list. Entries are sorted with the current listing-style
        /// flag.
        /// </summary>
        private void LoadSubscriptions(List<NamedObjectDescriptor> subscriptions)
        {
            LoadingTree?.Invoke(this, new LoadingTreeEventArgs(LeftBarCollection.Subscriptions, true));
            SubscriptionList = new List<ListViewItem>();
            Subscriptions = new ObservableCollection<ListViewItem>();

            subscriptions?.ForEach(i => SubscriptionList.Add(new ListViewItem
                {
                    Path = i.Path,
                    Name = i.Name
                }));

            SortList(SubscriptionList);
            SubscriptionList.ForEach(i => Subscriptions.Add(i));

            LoadingTree?.Invoke(this, new LoadingTreeEventArgs(LeftBarCollection.Subscriptions, false));
            messageHub.Publish(new LeftBarChangeRequest { Action = LeftBarAction.SubscriptionsLoaded });
        }

        /// <summary>
        /// A comparer is built each time, so the current value of firstFoldersPreference is used. A
        /// null list is ignored.
        /// </summary>
        private void SortList(List<ListViewItem> list)
        {
            var comparer = new LeftBarItemComparer<ListViewItem>(firstFoldersPreference);
            list?.Sort(comparer);
        }

        /// <summary>
        /// An existing collection is cleared and refilled in place, so bound views keep the same
        /// instance. The list must not be null.
        /// </summary>
        private void UpdateCollection(ObservableCollection<ListViewItem> collection, List<ListViewItem> list)
        {
            if (collection == null) 
                collection = new ObservableCollection<ListViewItem>();
            else collection.Clear();
            list.ForEach(f => collection.Add(f));
        }

        /// <summary>
        /// Only Personal and Shared views are kept; views of any other type are dropped.
        /// ViewsLoaded is published only on success, while the finally block always closes the busy
        /// signal, even if the service throws.
        /// </summary>
        private async Task LoadViews()
        {
            LoadingTree?.Invoke(this, new LoadingTreeEventArgs(LeftBarCollection.Views, true));
            try
            {
                var viewsResult = await viewsService.List();
                PersonalViews = viewsResult
                    .Where(v => v.ViewType == ViewType.Personal)
                    .Select(f => new Models.ViewListItem
                    {
                        Name = f.Name,
                        Id = f.Id,
                        Path = f.Path,
                        ViewType = f.ViewType
                    }).ToList();
                SharedViews = viewsResult
                    .Where(v => v.ViewType == ViewType.Shared)
                    .Select(f => new Models.ViewListItem
                    {
                        Name = f.Name,
                        Id = f.Id,
                        Path = f.Path,
                        ViewType = f.ViewType
                    }).ToList();
                messageHub.Publish(new LeftBarChangeRequest { Action = LeftBarAction.ViewsLoaded });
            }
            finally
            {
                LoadingTree?.Invoke(this, new LoadingTreeEventArgs(LeftBarCollection.Views, false));
            }
        }

        /// <summary>
        /// A null result leaves Shares null, so a later LoadShares request fetches again.
        /// SharesLoaded is published even then. Sorting uses SharesItemComparer with the
        /// listing-style flag.
        /// </summary>
        private async Task LoadShares()
        {
            LoadingTree?.Invoke(this, new LoadingTreeEventArgs(LeftBarCollection.Shares, true));
            try
            {
                var sharesResult = await sharesService.List();
                Shares = sharesResult?.Select(f => new ShareListItem
                {
                    Recipient = f.Recipient,
                    Hash = f.Hash,
                    Path = f.Path,
                    Title = f.Title,
                    ExpiryDate = f.ExpiryDate,
                    IsDeleted = f.IsDeleted
                }).ToList();
                SharesItemComparer<ShareListItem> comparer = new(firstFoldersPreference);
                Shares?.Sort(comparer);
                messageHub.Publish(new LeftBarChangeRequest { Action = LeftBarAction.SharesLoaded });
            }
            finally
            {
                LoadingTree?.Invoke(this, new LoadingTreeEventArgs(LeftBarCollection.Shares, false));
            }

        }

        /// <summary>
        /// The constructor's handler turns each raise of this event into a hub message. The private
        /// events below link each server fetch to the handler that builds its list.
        /// </summary>
        internal event LoadingTreeEventHandler LoadingTree;
        private event UpdateEventHandler<(ListView BrowseResult, List<ITagDescriptor> DefaultColumns, bool ShowEveryFolder)> RootFoldersLoaded;
        private event UpdateEventHandler<List<Favorite>> FavoritesListLoaded;
        private event UpdateEventHandler<List<ObjectListItem>> RecentsListLoaded;
        private event UpdateEventHandler<SearchResult> CheckedOutListLoaded;
        private event UpdateEventHandler<List<MonitoredDocumentDescriptor>> AwaitingListLoaded;
        private event UpdateEventHandler<List<NamedObjectDescriptor>> SubscriptionsLoaded;
    }
}

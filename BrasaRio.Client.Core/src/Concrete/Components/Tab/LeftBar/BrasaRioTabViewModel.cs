/*
 * Backs the tab's left bar, which shows six trees of repository items: root folders, favourites,
 * recent documents, checked-out items, files awaiting a first add, and subscriptions.
 * LeftBarHelper owns the collections and counters, and this class forwards them to the view.
 * LeftBarChangeRequest messages say when a helper collection has been reloaded, and the class then
 * re-raises PropertyChanged for it. The helper's LoadingTree event drives the per-tree loading
 * flags. Selecting an item checks access and publishes a request to show that folder or to open it
 * in a new tab. Context-menu commands check in, undo locks, rename or remove favourites,
 * unsubscribe and first-add awaiting files through CommandHelper and the folder service, and they
 * clear the tree's selection afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Concrete.Helpers.LeftBar;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Administration.Tags;
using ListViewItem = BrasaRio.Client.Core.Models.ListViewItem;

namespace BrasaRio.Client.Core.Concrete.Components.Tab.LeftBar
{
    /// <summary>
    /// Inherits TabId, OnNotifyPropertyChanged and RegisterForDispose from BaseTabViewModel.
    /// </summary>
    public class BrasaRioTabViewModel : BaseTabViewModel
    {
        private readonly IAccessService accessService;
        private readonly IDialogsService dialogService;
        private readonly IFoldersService folderService;
        private readonly IMessageHub messageHub;
        private readonly LeftBarHelper leftBarHelper;
        /// <summary>
        /// Its Value is read only in ShowFolder, after an admin login's first access check fails,
        /// so the constructor never resolves it.
        /// </summary>
        private readonly Lazy<IContext> context;
        private readonly CommandHelper commandHelper;
        /// <summary>
        /// Login context: its IsReadOnly is copied at construction, its IsAdmin gates the access
        /// fallback in ShowFolder, and its UserName is used to rewrite the Home and Trash entries.
        /// </summary>
        private readonly IContext contextLogin;
        private readonly IPreferencesService preferencesService;
        private readonly IFileSystemHelper fileSystemHelper;

        #region Commands

        /// <summary>
        /// Selection-changed commands, one per tree; each accepts either a single ListViewItem or
        /// the tree's selected-items list, which GetSingleSelectedItem narrows to one item.
        /// </summary>
        public ICommand TreeviewAwaitingSelectedItemChanged { get; }
        public ICommand TreeviewSubscriptionsSelectedItemChanged { get; }
        public ICommand TreeviewCheckedOutSelectedItemChanged { get; }
        public ICommand TreeviewFavouritesSelectedItemChanged { get; }
        public ICommand TreeviewRecentsSelectedItemChanged { get; }
        public ICommand TreeviewRootSelectedItemChanged { get; set; }
        public ICommand ExpandSubscriptionsCommand { get; }
        public ICommand ExpandCheckedOutCommand { get; }
        public ICommand ExpandFavouritesCommand { get; }
        public ICommand ExpandRecentsCommand { get; }
        public ICommand ExpandAwaitingCommand { get; }
        public ICommand ExpandRootCommand { get; }
        /// <summary>
        /// Context-menu commands receive the tree's selected items as an IList; the ones gated on
        /// !IsReadOnly stay disabled for read-only logins.
        /// </summary>
        public ICommand RemoveFavourite { get; set; }
        public ICommand AddFavourites { get; set; }
        public ICommand MoveToTrash { get; set; }
        public ICommand RenameFavourite { get; set; }
        public ICommand CheckIn { get; set; }
        public ICommand UndoLock { get; set; }
        public ICommand Unsubscribe { get; set; }
        public ICommand EditSubscribe { get; set; }
        public ICommand FirstCheckIn { get; set; }
        public ICommand ShowInExplorer { get; set; }

        #endregion

        #region Public Properties
        /// <summary>
        /// These getters forward to LeftBarHelper on every read, so a binding picks up a replaced
        /// instance only after the matching Update method raises PropertyChanged for it.
        /// </summary>
        public ObservableCollection<ListViewItem> RootFolders => leftBarHelper.RootFolders;
        public ObservableCollection<ListViewItem> FavouritesList => leftBarHelper.Favourites;
        public ObservableCollection<ListViewItem> RecentDocuments => leftBarHelper.RecentDocuments;
        public int ChangedCounter => leftBarHelper.ChangedCounter;
        public int AddedCounter => leftBarHelper.AddedCounter;
        public int CheckedOutCounter => leftBarHelper.CheckedOutCounter;
        public ObservableCollection<ListViewItem> CheckedOutList => leftBarHelper.CheckedOutCollection;
        public ObservableCollection<ListViewItem> AwaitingAddDocumentList => leftBarHelper.AwaitingAddDocuments;


        public ObservableCollection<ListViewItem> SubscriptionsList => leftBarHelper.Subscriptions;

        /// <summary>
        /// Copied from contextLogin at the end of the constructor. The CanExecute lambdas created
        /// earlier read it each time they are queried, so they still see the copied value.
        /// </summary>
        private bool IsReadOnly { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// Each tree has three fields: a collapsed flag seeded from LeftBarHelper, a selected item
        /// set by UpdateSelection or cleared after context actions, and a loading flag driven by
        /// the helper's LoadingTree event.
        /// </summary>
        private bool brasarioTreeCollapsed;
        private object brasarioTreeSelectedItem;
        private bool brasarioTreeIsLoading;

        private bool favouritesTreeCollapsed;
        private object favouritesTreeSelectedItem;
        private bool favouritesTreeIsLoading;

        private bool recentsTreeCollapsed;
        private object recentsTreeSelectedItem;
        private bool recentsTreeIsLoading;

        private bool checkedOutTreeCollapsed;
        private object checkedOutTreeSelectedItem;
        private bool checkedOutTreeIsLoading;

        private bool awaitingAddTreeTreeCollapsed;
        private object awaitingAddTreeSelectedItem;
        private bool awaitingAddTreeIsLoading;

        private bool subscriptionsTreeCollapsed;
        private object subscriptionsTreeSelectedItem;
        private bool subscriptionsTreeIsLoading;

        public bool BrasarioTreeCollapsed
        {
            get => brasarioTreeCollapsed;
            set
            {
                // The message carries only the tab and which tree changed, not the new value. It
                // is published before the field changes and even when the value is the same; the
                // other five collapsed properties follow the same pattern.
                messageHub.Publish(new TreeStateChangedRequested
                {
                    TabId = TabId,
                    Collection = LeftBarCollection.Root
                });
                brasarioTreeCollapsed = value;
                OnNotifyPropertyChanged(nameof(BrasarioTreeCollapsed));
            }
        }

        public object BrasarioTreeSelectedItem
        {
            get => brasarioTreeSelectedItem;
            set
            {
                brasarioTreeSelectedItem = value;
                OnNotifyPropertyChanged(nameof(BrasarioTreeSelectedItem));
            }
        }

        public bool BrasarioTreeIsLoading
        {
            get => brasarioTreeIsLoading;
            set
            {
                brasarioTreeIsLoading = value;
                OnNotifyPropertyChanged(nameof(BrasarioTreeIsLoading));
            }
        }

        public bool FavouritesTreeCollapsed
        {
            get => favouritesTreeCollapsed;
            set
            {
                messageHub.Publish(new TreeStateChangedRequested
                {
                    TabId = TabId,
                    Collection = LeftBarCollection.Favourites
                });
                favouritesTreeCollapsed = value;
                OnNotifyPropertyChanged(nameof(FavouritesTreeCollapsed));
            }
        }

        public object FavouritesTreeSelectedItem
        {
            get => favouritesTreeSelectedItem;
            set
            {
                favouritesTreeSelectedItem = value;
                OnNotifyPropertyChanged(nameof(FavouritesTreeSelectedItem));
            }
        }

        public bool FavouritesTreeIsLoading
        {
            get => favouritesTreeIsLoading;
            set
            {
                favouritesTreeIsLoading = value;
                OnNotifyPropertyChanged(nameof(FavouritesTreeIsLoading));
            }
        }

        public bool RecentsTreeCollapsed
        {
            get => recentsTreeCollapsed;
            set
            {
                messageHub.Publish(new TreeStateChangedRequested
                {
                    TabId = TabId,
                    Collection = LeftBarCollection.RecentDocuments
                });
                recentsTreeCollapsed = value;
                OnNotifyPropertyChanged(nameof(RecentsTreeCollapsed));
            }
        }

        public object RecentsTreeSelectedItem
        {
            get => recentsTreeSelectedItem;
            set
            {
                recentsTreeSelectedItem = value;
                OnNotifyPropertyChanged(nameof(RecentsTreeSelectedItem));
            }
        }

        public bool RecentsTreeIsLoading
        {
            get => recentsTreeIsLoading;
            set
            {
                recentsTreeIsLoading = value;
                OnNotifyPropertyChanged(nameof(RecentsTreeIsLoading));
            }
        }

        public bool CheckedOutTreeCollapsed
        {
            get => checkedOutTreeCollapsed;
            set
            {
                messageHub.Publish(new TreeStateChangedRequested
                {
                    TabId = TabId,
                    Collection = LeftBarCollection.CheckedOut
                });
                checkedOutTreeCollapsed = value;
                OnNotifyPropertyChanged(nameof(CheckedOutTreeCollapsed));
            }
        }

        public object CheckedOutTreeSelectedItem
        {
            get => checkedOutTreeSelectedItem;
            set
            {
                checkedOutTreeSelectedItem = value;
                OnNotifyPropertyChanged(nameof(CheckedOutTreeSelectedItem));
            }
        }

        public bool CheckedOutTreeIsLoading
        {
            get => checkedOutTreeIsLoading;
            set
            {
                checkedOutTreeIsLoading = value;
                OnNotifyPropertyChanged(nameof(CheckedOutTreeIsLoading));
            }
        }

        public bool AwaitingAddTreeCollapsed
        {
            // Seeded in the constructor from the helper's AwaitingAddDocumentsTreeCollapsed.
            get => awaitingAddTreeTreeCollapsed;
            set
            {
                messageHub.Publish(new TreeStateChangedRequested
                {
                    TabId = TabId,
                    Collection = LeftBarCollection.AwaitingAdd
                });
                awaitingAddTreeTreeCollapsed = value;
                OnNotifyPropertyChanged(nameof(AwaitingAddTreeCollapsed));
            }
        }

        public object AwaitingAddTreeSelectedItem
        {
            get => awaitingAddTreeSelectedItem;
            set
            {
                awaitingAddTreeSelectedItem = value;
                OnNotifyPropertyChanged(nameof(AwaitingAddTreeSelectedItem));
            }
        }

        public bool AwaitingAddTreeIsLoading
        {
            get => awaitingAddTreeIsLoading;
            set
            {
                awaitingAddTreeIsLoading = value;
                OnNotifyPropertyChanged(nameof(AwaitingAddTreeIsLoading));
            }
        }

        public bool SubscriptionsTreeCollapsed
        {
            get => subscriptionsTreeCollapsed;
            set
            {
                messageHub.Publish(new TreeStateChangedRequested
                {
                    TabId = TabId,
                    Collection = LeftBarCollection.Subscriptions
                });
                subscriptionsTreeCollapsed = value;
                OnNotifyPropertyChanged(nameof(SubscriptionsTreeCollapsed));
            }
        }

        public object SubscriptionsTreeSelectedItem
        {
            get => subscriptionsTreeSelectedItem;
            set
            {
                subscriptionsTreeSelectedItem = value;
                OnNotifyPropertyChanged(nameof(SubscriptionsTreeSelectedItem));
            }
        }

        public bool SubscriptionsTreeIsLoading
        {
            get => subscriptionsTreeIsLoading;
            set
            {
                subscriptionsTreeIsLoading = value;
                OnNotifyPropertyChanged(nameof(SubscriptionsTreeIsLoading));
            }
        }

        private bool openFavouritesInNewTab;
        /// <summary>
        /// Set by LoadPreferences, at start-up on a thread-pool task and again on each
        /// PreferencesChangeRequested message. ShowFolder reads it when a favourite is opened. It
        /// keeps its default of false until the first load completes.
        /// </summary>
        public bool OpenFavouritesInNewTab
        {
            get => openFavouritesInNewTab;
            set
            {
                openFavouritesInNewTab = value;
                OnNotifyPropertyChanged(nameof(OpenFavouritesInNewTab));
            }
        }

        #endregion
        /// <summary>
        /// Wires the view model in a fixed order: it seeds the collapsed flags, subscribes to the
        /// hub, creates the commands, starts the preference load, copies the read-only flag and
        /// attaches the LoadingTree handler last. A loading event raised before that point does not
        /// reach this instance.
        /// </summary>
        public BrasaRioTabViewModel(IMessageHub messageHub, ICommandProvider commandProvider,
            IDialogsService dialogService, CommandHelper commandHelper, LeftBarHelper leftBarHelper,
            IAccessService accessService, Lazy<IContext> context, IContext contextLogin, 
            IPreferencesService preferencesService, IFoldersService folderService, IFileSystemHelper fileSystemHelper) 
        {
            this.messageHub = messageHub;
            this.dialogService = dialogService;
            this.leftBarHelper = leftBarHelper;
            this.accessService = accessService;
            this.context = context;
            this.preferencesService = preferencesService;
            this.contextLogin = contextLogin;
            this.commandHelper = commandHelper;
            this.folderService = folderService;
            this.fileSystemHelper = fileSystemHelper;

            // Writing the backing fields rather than the properties avoids publishing
            // TreeStateChangedRequested for the initial values.
            brasarioTreeCollapsed = leftBarHelper.BrasarioTreeCollapsed;
            favouritesTreeCollapsed = leftBarHelper.FavouritesTreeCollapsed;
            recentsTreeCollapsed = leftBarHelper.RecentsTreeCollapsed;
            checkedOutTreeCollapsed = leftBarHelper.CheckedOutTreeCollapsed;
            subscriptionsTreeCollapsed = leftBarHelper.SubscriptionsTreeCollapsed;
            awaitingAddTreeTreeCollapsed = leftBarHelper.AwaitingAddDocumentsTreeCollapsed;

            // Each Loaded action maps to one Update method that re-raises PropertyChanged for that
            // tree; any other action matches no case and is ignored.
            var subscribe = messageHub.Messages<LeftBarChangeRequest>().Subscribe(e =>
            {
                switch (e.Action)
                {
                    case LeftBarAction.SubscriptionsLoaded:
                        UpdateSubscriptions();
                        break;
                    case LeftBarAction.CheckedOutLoaded:
                        UpdateCheckedOut();
                        break;
                    case LeftBarAction.RecentDocumentsLoaded:
                        UpdateRecentDocuments();
                        break;
                    case LeftBarAction.FavouritesLoaded:
                        UpdateFavourites();
                        break;
                    case LeftBarAction.RootFoldersLoaded:
                        UpdateRootFolders();
                        break;
                    case LeftBarAction.AwaitingAddDocumentsLoaded:
                        UpdateAwaitingAddDocuments();
                        break;
                }
            });
            // Registered so that the subscription's lifetime ends with the view model's disposal.
            RegisterForDispose(subscribe);

            // root=true makes ShowFolderRequested carry IsAdminFolder when the selected item is
            // not a document.
            TreeviewRootSelectedItemChanged = commandProvider.CreateRelayCommand(async o =>
            {
                var item = GetSingleSelectedItem(o);
                await ShowFolder(item, false, false, true);
                UpdateSelection(item, false, false, false, false, false, false);
            });
            // Toggling through the property, not the field, so that a TreeStateChangedRequested
            // message is published.
            ExpandRootCommand = commandProvider.CreateRelayCommand(o => BrasarioTreeCollapsed = !BrasarioTreeCollapsed);

            // favourites=true lets ShowFolder apply OpenFavouritesInNewTab and the admin fallback;
            // only the favourites tree keeps the item selected.
            TreeviewFavouritesSelectedItemChanged = commandProvider.CreateRelayCommand(async o =>
            {
                var item = GetSingleSelectedItem(o);
                await ShowFolder(item, true, false, false);
                UpdateSelection(item, false, true, false, false, false, false);
            });
            ExpandFavouritesCommand = commandProvider.CreateRelayCommand(o => FavouritesTreeCollapsed = !FavouritesTreeCollapsed);
            // The spinner is managed inside RemoveFromFavourite; the selection is cleared once the
            // removal has finished.
            RemoveFavourite = commandProvider.CreateRelayCommand(c => !IsReadOnly, async e =>
            {

                await RemoveFromFavourite(e);
                FavouritesTreeSelectedItem = null;
            });
            // Enabled only when exactly one item is selected. The rename itself happens in a
            // dialog, and the selection is cleared straight after the dialog is opened.
            RenameFavourite = commandProvider.CreateRelayCommand(c => !IsReadOnly && (c as System.Collections.IList)?.Count == 1, e =>
            {
                RenameFromFavourite(e);
                FavouritesTreeSelectedItem = null;
            });

            // recents=true enables the admin access fallback in ShowFolder.
            TreeviewRecentsSelectedItemChanged = commandProvider.CreateRelayCommand(async o =>
            {
                var item = GetSingleSelectedItem(o);
                await ShowFolder(item, false, true, false);
                UpdateSelection(item, false, false, false, false, false, false);
            });
            ExpandRecentsCommand = commandProvider.CreateRelayCommand(o => RecentsTreeCollapsed = !RecentsTreeCollapsed);

            // Checked-out items open without the favourites, recents or root options and stay
            // selected only in the checked-out tree.
            TreeviewCheckedOutSelectedItemChanged = commandProvider.CreateRelayCommand(async o =>
            {
                var item = GetSingleSelectedItem(o);
                await ShowFolder(item, false, false, false);
                UpdateSelection(item, false, false, false, true, false, false);
            });
            ExpandCheckedOutCommand = commandProvider.CreateRelayCommand(o => CheckedOutTreeCollapsed = !CheckedOutTreeCollapsed);

            // Cast throws InvalidCastException if the list holds anything other than
            // ObjectDescriptor. A parameter that is not a list yields null and skips the action,
            // but the selection is still cleared.
            CheckIn = commandProvider.CreateRelayCommand(c => !IsReadOnly, async e =>
            {
                var objectDescriptorList = (e as System.Collections.IList)
                    ?.Cast<ObjectDescriptor>()
                    .ToList();
                if (objectDescriptorList != null)
                {
                    await UnlockOrCheckIn(objectDescriptorList, true);
                }
                CheckedOutTreeSelectedItem = null;
            });
            // Same flow as CheckIn but with checkIn=false, so UnlockOrCheckIn calls UndoCheckOut
            // and returns no tags.
            UndoLock = commandProvider.CreateRelayCommand(c => !IsReadOnly, async e =>
            {
                var objectDescriptorList = (e as System.Collections.IList)
                    ?.Cast<ObjectDescriptor>()
                    .ToList();
                if (objectDescriptorList != null)
                {
                    await UnlockOrCheckIn(objectDescriptorList, false);
                }
                CheckedOutTreeSelectedItem = null;
            });

            // Awaiting items are only selected here, not opened; FirstCheckIn acts on them.
            TreeviewAwaitingSelectedItemChanged = commandProvider.CreateRelayCommand(o => UpdateSelection(GetSingleSelectedItem(o), false, false, false, false, true, false));
            ExpandAwaitingCommand = commandProvider.CreateRelayCommand(o => AwaitingAddTreeCollapsed = !AwaitingAddTreeCollapsed);

            // Clears the awaiting selection only after AddExistingFiles has finished, including
            // when the user declined a file and the method returned early.
            FirstCheckIn = commandProvider.CreateRelayCommand(c => !IsReadOnly, async e =>
            {
                await AddExistingFiles(e);
                AwaitingAddTreeSelectedItem = null;
            });
            // Enabled for exactly one item. A document opens its parent folder's local path and
            // any other item opens its own. Example: selecting /A/b.docx passes the local name of
            // /A to Process.Start.
            ShowInExplorer = commandProvider.CreateRelayCommand(c => (c as System.Collections.IList)?.Count == 1, e =>
            {
                var aItem = GetSingleSelectedItem(e);
                Process.Start(fileSystemHelper.LocalName(aItem.Type == ObjectType.Document ? aItem.Parent : aItem));
            });

            // Keeps the item selected only in the subscriptions tree after asking ShowFolder to
            // display it.
            TreeviewSubscriptionsSelectedItemChanged = commandProvider.CreateRelayCommand(async o =>
            {
                var item = GetSingleSelectedItem(o);
                await ShowFolder(item, false, true, false);
                UpdateSelection(item, false, false, false, false, false, true);
            });
            // Passes the single selected descriptor to commandHelper.Subscribe; a parameter that
            // is not a list makes it skip the call but still clears the selection.
            EditSubscribe = commandProvider.CreateRelayCommand(c => !IsReadOnly && (c as System.Collections.IList)?.Count == 1, e =>
            {
                var objectDescriptor = (e as System.Collections.IList)?.Cast<ObjectDescriptor>().FirstOrDefault();
                if (objectDescriptor != null)
                    commandHelper.Subscribe(objectDescriptor);
                SubscriptionsTreeSelectedItem = null;
            });
            Unsubscribe = commandProvider.CreateRelayCommand(c => !IsReadOnly, async e =>
            {
                var objectDescriptorList = (e as System.Collections.IList)
                    ?.Cast<ObjectDescriptor>()
                    .ToList();
                // Builds one Subscription with SubscriptionType.None per selected descriptor. When
                // the parameter is not a list, an empty list is still passed to Unsubscribe.
                var subscriptionList = new List<Subscription>();
                objectDescriptorList?.ForEach(od => subscriptionList.Add(new Subscription
                {
                    SubscriptionType = SubscriptionType.None,
                    ObjectDescriptor = od
                }));
                await commandHelper.Unsubscribe(subscriptionList);
                SubscriptionsTreeSelectedItem = null;
            });
            ExpandSubscriptionsCommand = commandProvider.CreateRelayCommand(o => SubscriptionsTreeCollapsed = !SubscriptionsTreeCollapsed);

            // These are CommandHelper's own command instances, so their CanExecute rules come from
            // the helper and are not gated by this class's IsReadOnly.
            AddFavourites = commandHelper.AddToFavouritesCommand;
            MoveToTrash = commandHelper.MoveToTrashCommand;

            // Not awaited: the constructor returns before preferences are loaded, and
            // OpenFavouritesInNewTab is then set from a thread-pool thread.
            Task.Run(async () => await LoadPreferences());

            // Reloads preferences each time a PreferencesChangeRequested message arrives.
            var subscribeCommon = messageHub.Messages<CommonChangeRequest>()
                .Where(m => m.Action == CommonAction.PreferencesChangeRequested)
                .Subscribe(async e => await LoadPreferences());
            RegisterForDispose(subscribeCommon);

            // This only reapplies the Home and Trash rewrite and re-raises RootFolders; it does
            // not reload the collection itself.
            var subscribeShowEveryFolder = messageHub.Messages<CommonChangeRequest>()
                .Where(m => m.Action == CommonAction.ShowEveryFolderChanged)
                .Subscribe(e => UpdateRootFolders());
            RegisterForDispose(subscribeShowEveryFolder);

            IsReadOnly = contextLogin.IsReadOnly;

            leftBarHelper.LoadingTree += LeftBarHelper_LoadingTree;
        }

        /// <summary>
        /// Copies the helper's per-tree loading state onto the matching IsLoading property; tree
        /// values with no case are ignored.
        /// </summary>
        private void LeftBarHelper_LoadingTree(object sender, LoadingTreeEventArgs e)
        {
            switch (e.Tree)
            {
                case LeftBarCollection.Root:
                    BrasarioTreeIsLoading = e.InProgress;
                    break;
                case LeftBarCollection.Favourites:
                    FavouritesTreeIsLoading = e.InProgress;
                    break;
                case LeftBarCollection.RecentDocuments:
                    RecentsTreeIsLoading = e.InProgress;
                    break;
                case LeftBarCollection.CheckedOut:
                    CheckedOutTreeIsLoading = e.InProgress;
                    break;
                case LeftBarCollection.AwaitingAdd:
                    AwaitingAddTreeIsLoading = e.InProgress;
                    break;
                case LeftBarCollection.Subscriptions:
                    SubscriptionsTreeIsLoading = e.InProgress;
                    break;
            }
        }

        /// <summary>
        /// Shows the favourites spinner for the whole call; the finally block clears it even if
        /// RemoveFavorite throws. A parameter that is not a list passes null to RemoveFavorite.
        /// </summary>
        private async Task RemoveFromFavourite(object e)
        {
            FavouritesTreeIsLoading = true;
            var objectDescriptorList = (e as System.Collections.IList)
                ?.Cast<ObjectDescriptor>()
                .ToList();
            try
            {
                await leftBarHelper.RemoveFavorite(objectDescriptorList);
            }
            finally
            {
                FavouritesTreeIsLoading = false;
            }
        }

        /// <summary>
        /// Uses only the first descriptor; the command's CanExecute already limits the selection to
        /// one item.
        /// </summary>
        private void RenameFromFavourite(object e)
        {
            var firstFavourites = (e as System.Collections.IList)?.Cast<ObjectDescriptor>().FirstOrDefault();
            if (firstFavourites != null)
                dialogService.Open(Models.Dialog.RenameFavourites, firstFavourites);
        }

        /// <summary>
        /// Does a first check-in of selected awaiting items in four stages. It checks in entries
        /// that are neither documents nor new-folder wrappers and keeps their tags. It creates the
        /// parent folders needed by files inside new folders. It collects the local paths of
        /// documents, grouped by parent. It then uploads each group with the accumulated tags and
        /// asks monitoring to recheck the uploaded paths. A parameter that is not a list does
        /// nothing.
        /// </summary>
        private async Task AddExistingFiles(object e)
        {
            if (e is System.Collections.IList selectedObjects)
            {
                // OfType drops any element that is not an ObjectDescriptor without raising an
                // error.
                var objectDescriptors = selectedObjects.OfType<ObjectDescriptor>().ToList();
                // Unlock and Get Tags
                var tags = new Dictionary<string, BrasaRio.Services.Models.Tags.TagValue>();
                // Keeps entries that are neither new-folder wrappers nor documents; only these go
                // through UnlockOrCheckIn here, and its tags seed the uploads below.
                var filesOnly = objectDescriptors
                    .Where(x => !(x is AwaitingAddNewFolderItem) && x.Type != ObjectType.Document)
                    .ToList();
                if (filesOnly.Count > 0)
                {
                    tags = await UnlockOrCheckIn(filesOnly, true);
                }

                //make list of files to add
                var firstCheckInPathes = new Dictionary<ObjectDescriptor, List<string>>();
                // Expands each new-folder wrapper into the files it carries, so those files are
                // uploaded alongside directly selected documents.
                var fileFromNewFolders = objectDescriptors
                    .OfType<AwaitingAddNewFolderItem>()
                    .SelectMany(folder => folder.Files)
                    .ToList();
                // Missing parent folders are created before any upload, one at a time in the order
                // their files appear, so that each group below has a destination.
                var newFolderParents =
                    fileFromNewFolders.Select(document => document.Parent).Distinct();
                foreach (var folder in newFolderParents)
                {
                    if (!await folderService.FolderAlreadyExists(folder))
                    {
                        await folderService.Create(folder);
                    }
                }

                // Only documents are uploaded; folders and new-folder wrappers are filtered out at
                // this point.
                foreach (var m in objectDescriptors.Concat(fileFromNewFolders)
                             .Where(x => x.Type == ObjectType.Document)
                             .ToList())
                {
                    //check if the file is being written to
                    var fileName = fileSystemHelper.LocalName(m);
                    var fileInUse = fileSystemHelper.CheckFile(fileName);
                    // Prompts only when the local file cannot be written and is not read-only. If
                    // the user declines, the whole method returns: no group is uploaded, but
                    // folders already created above remain.
                    if (fileSystemHelper.CannotWriteTo(fileName) && !fileInUse.IsReadonly &&
                        !AskIfDoForLockedObject(m, m.Path.ToString(), true))
                        return;
                    //make list of files to add
                    if (firstCheckInPathes.ContainsKey(m.Parent))
                        firstCheckInPathes[m.Parent].Add(fileName);
                    else
                        firstCheckInPathes.Add(m.Parent, new List<string> { fileName });
                }

                //Batch upload files with folders
                foreach (var parent in firstCheckInPathes.Keys)
                {
                    // Each parent gets one batch call with the shared tag dictionary. Tags
                    // returned by one batch are merged in, so later batches receive them, and a
                    // key that is returned again overwrites the earlier value. Example: tags {a:1}
                    // plus a returned {a:2, b:3} gives {a:2, b:3} for the next parent.
                    var getTagsFromAddFile =
                        await commandHelper.AddFiles(firstCheckInPathes[parent], parent, tags, null);
                    //Save Tags
                    if (getTagsFromAddFile != null && getTagsFromAddFile.Count > 0)
                    {
                        foreach (var item in getTagsFromAddFile)
                        {
                            if (tags.ContainsKey(item.Key))
                            {
                                tags[item.Key] = item.Value;
                            }
                            else
                            {
                                tags.Add(item.Key, item.Value);
                            }
                        }
                    }
                }

                await ShowFolder(e as ListViewItem, false, false);

                // Sends every local path queued for upload, including files from new folders.
                messageHub.Publish(new MonitoringCheckRequested
                {
                    ChangedLocalPaths = firstCheckInPathes.SelectMany(pair => pair.Value).ToList()
                });
            }
        }

        /// <summary>
        /// Returns whatever the dialog callbacks left in doAction when Open returns, so the result
        /// is false if no callback has run by then. Cancel gives false and force gives true. Try
        /// again gives true once the file is writable; otherwise it opens the same dialog again
        /// recursively and uses that answer. CanDoForce is passed as false, and the force title
        /// depends on checkIn.
        /// </summary>
        public bool AskIfDoForLockedObject(ObjectDescriptor fileInUse, string fileName, bool checkIn)
        {
            var doAction = false;
            dialogService.Open(Models.Dialog.FileInUseWarning, new FileInUseParameters
            {
                FileName = fileName,
                CanDoForce = false,
                ForceActionTitle = checkIn
                    ? CoreTerms.BrasaRioTab_Message_ForceCheckIn
                    : CoreTerms.BrasaRioTab_Message_ForceUndoLock,
                OnCancel = () => doAction = false,
                OnTryAgain = () =>
                {
                    // Recomputes the local path from the descriptor, because fileName holds the
                    // displayed repository path and not the local one.
                    var fi = fileSystemHelper.LocalName(fileInUse);
                    doAction = !fileSystemHelper.CannotWriteTo(fi) || AskIfDoForLockedObject(fileInUse, fileName, checkIn);
                },
                OnForceCheckIn = () => doAction = true
            });
            return doAction;
        }

        /// <summary>
        /// Refreshes lock state before acting. It then either checks in or undoes the checkout for
        /// the whole list, or shows an information dialog when the lock is not held by this user.
        /// It returns the tags from check-in, or an empty dictionary in every other case.
        /// </summary>
        private async Task<Dictionary<string, BrasaRio.Services.Models.Tags.TagValue>> UnlockOrCheckIn(
            List<ObjectDescriptor> objectDescriptorList, bool checkIn)
        {
            // Before we begin, validate that the object is actually checked-out to the current user. This is a very
            // basic way of stopping two instances working ont the same locked object.

            var columns = new List<BrasaRio.Services.Abstracts.Tags.ITagDescriptor>();
            // Only these two lock-related properties are requested for the objects being acted on.
            columns.Add(new TagDescriptor { Name = "checked-out", Namespace = "DAV:" });
            columns.Add(new TagDescriptor { Name = "checked-out-user", Namespace = "BRASARIO:" });

            List<BrasaRio.Services.Models.ListViewItem> refreshedItems = await folderService.Refresh(new RefreshOptions
            {
                Columns = columns,
                Objects = objectDescriptorList
            });

            var tags = new Dictionary<string, BrasaRio.Services.Models.Tags.TagValue>();
            // The first refreshed item's CheckedOutToMe decides for the whole batch; a null or
            // empty refresh result takes the dialog branch.
            if (refreshedItems != null && refreshedItems.Any() && refreshedItems[0].CheckedOutToMe)
            {
                // Proceed with the action as normal.

                if (checkIn)
                {
                    // Only check-in yields tags; undo leaves the dictionary empty.
                    tags = await commandHelper.CheckIn(objectDescriptorList);
                }
                else
                {
                    await commandHelper.UndoCheckOut(objectDescriptorList);
                }
            }
            else
            {
                // When the dialog closes, an update request is published for the checked-out
                // collection; no action is taken and the returned tags stay empty.
                dialogService.Open(
                    Models.Dialog.LogoInformation,
                    new InformationParameters
                    {
                        Title = CoreTerms.BrasaRioTab_Title_CannotDoTheAction,
                        Text = CoreTerms.BrasaRioTab_Message_FileFolderWasUnlockedByAnotherUser,
                        ButtonText = CoreTerms.Common_Button_OK,
                        CloseAction = () =>
                            messageHub.Publish(new LeftBarUpdateRequest { Collection = LeftBarCollection.CheckedOut })
                    });
            }

            // If any of the document we are working with was awaiting add
            var awaitingFilesToRemove = leftBarHelper.AwaitingAddedFilesList
                .Where(file => refreshedItems != null && refreshedItems.Any(file.IsChildOf));
            // The Where clause is lazy and runs when ToList builds the message. Awaiting files
            // that are children of any refreshed item are sent for a monitoring recheck, whichever
            // branch ran above.
            messageHub.Publish(new MonitoringCheckRequested
            {
                ChangedObjects = awaitingFilesToRemove.OfType<ObjectDescriptor>().ToList()
            });
            return tags;
        }

        /// <summary>
        /// When started by the constructor's Task.Run, this raises PropertyChanged off the calling
        /// thread.
        /// </summary>
        private async Task LoadPreferences()
        {
            var preferences = await preferencesService.Load();
            OpenFavouritesInNewTab = preferences.OpenFavouritesInNewTab;
        }

        /// <summary>
        /// Does nothing for a null item. Otherwise it checks access by path, then either opens a
        /// new tab, shows the folder in this tab, or reports that the folder was not found.
        /// </summary>
        private async Task ShowFolder(ListViewItem value, bool favourites, bool recents, bool root = false)
        {
            if (value == null)
                return;

            // Access is checked by path only, using a new descriptor built from value.Path.
            bool canOpen = await accessService.CanOpen(new ObjectDescriptor { Path = value.Path });
            // For an admin login, items reached from favourites or recents get a second check, and
            // the lazily resolved context's IsAdmin also counts. Example: CanOpen is false both
            // times but context.Value.IsAdmin is true, so the folder opens.
            if (!canOpen && contextLogin.IsAdmin && (favourites || recents))
            {
                canOpen = await accessService.CanOpen(new ObjectDescriptor
                {
                    Path = value.Path
                }) || context.Value.IsAdmin;
            }
            if (canOpen)
            {
                // Opens in a new tab by path string only when the item came from favourites and
                // the preference is on; no TabId is sent.
                if (favourites && OpenFavouritesInNewTab)
                {
                    messageHub.Publish(new OpenTabRequested
                    {
                        Path = value.Path.ToString()
                    });
                }
                else
                {
                    // IsAdmin is sent only for items that are not documents and were opened with
                    // root=true, and is null otherwise. Example: a root folder whose IsAdminFolder
                    // is true sends true, while the same folder opened from recents sends null.
                    messageHub.Publish(new ShowFolderRequested {TabId = TabId, Folder = new ObjectDescriptor {Path = value.Path}, IsAdmin = value.Type != ObjectType.Document && root != false ? value.IsAdminFolder : (bool?)null});
                }
            }
            else
            {
                dialogService.Open(Models.Dialog.LogoInformation, new InformationParameters
                {
                    Title = CoreTerms.BrasaRioTab_Title_FolderNotFound,
                    Text = CoreTerms.BrasaRioTab_Message_FolderDoesNotExist,
                    ButtonText = CoreTerms.Common_Button_OK
                });
            }
        }

        /// <summary>
        /// Personalises two entries found by matching their display names to localized terms. Home
        /// is renamed to the capitalised user name and pointed at /Home/{user}/, and Trash keeps
        /// its name but is pointed at /Trash/{user}/. Example: user sam turns Home into "Sam" at
        /// /Home/sam/.
        /// </summary>
        private void UpdateRootFolders()
        {
            if (leftBarHelper.RootFolders != null)
            {
                // Once Home has been renamed, its name no longer matches the Home term, so a later
                // call leaves it as it is unless the helper has supplied fresh entries.
                var home = leftBarHelper.RootFolders.FirstOrDefault(f => f?.Name?.Equals(CoreTerms.Common_Folder_Home) == true);
                if (home != null)
                {
                    home.Name = FirstUpper(contextLogin.UserName);
                    home.Path = new WebDavClient.Models.DavPath($"/Home/{contextLogin.UserName}/");
                }
                var trash = leftBarHelper.RootFolders.FirstOrDefault(f => f?.Name?.Equals(CoreTerms.Common_Folder_Trash) == true);
                if (trash != null)
                {
                    trash.Path = new WebDavClient.Models.DavPath($"/Trash/{contextLogin.UserName}/");
                }

                OnNotifyPropertyChanged(nameof(RootFolders));
            }
        }

        /// <summary>
        /// Capitalises the first character using the current culture. Example: "sam" becomes "Sam"
        /// and "x" becomes "X"; null or empty input is returned unchanged.
        /// </summary>
        private string FirstUpper(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                return str.Substring(0, 1).ToUpper() + (str.Length > 1 ? str.Substring(1) : "");
            }
            return str;
        }

        /// <summary>
        /// A null helper collection raises nothing, so bindings stay on the previous instance.
        /// </summary>
        private void UpdateFavourites()
        {
            if (leftBarHelper.Favourites != null)
            {
                OnNotifyPropertyChanged(nameof(FavouritesList));
            }
        }

        private void UpdateRecentDocuments()
        {
            if (leftBarHelper.RecentDocuments != null)
            {
                OnNotifyPropertyChanged(nameof(RecentDocuments));
            }
        }

        /// <summary>
        /// Refreshes both counters along with the list; AddedCounter is left to
        /// UpdateAwaitingAddDocuments.
        /// </summary>
        private void UpdateCheckedOut()
        {
            if (leftBarHelper.CheckedOutCollection != null)
            {
                OnNotifyPropertyChanged(nameof(CheckedOutCounter));
                OnNotifyPropertyChanged(nameof(CheckedOutList));
                OnNotifyPropertyChanged(nameof(ChangedCounter));
            }
        }

        /// <summary>
        /// Raises without a null check, and also refreshes CheckedOutCounter along with the
        /// awaiting list and AddedCounter.
        /// </summary>
        private void UpdateAwaitingAddDocuments()
        {
            OnNotifyPropertyChanged(nameof(AwaitingAddDocumentList));
            OnNotifyPropertyChanged(nameof(AddedCounter));
            OnNotifyPropertyChanged(nameof(CheckedOutCounter));
        }

        private void UpdateSubscriptions()
        {
            if (leftBarHelper.Subscriptions != null)
            {
                OnNotifyPropertyChanged(nameof(SubscriptionsList));
            }
        }

        /// <summary>
        /// Accepts a single ListViewItem directly, or a list with exactly one element. Example: a
        /// list of two selected items returns null, and so does a list whose only element is not a
        /// ListViewItem.
        /// </summary>
        private ListViewItem GetSingleSelectedItem(object param)
        {
            if (param is ListViewItem item)
                return item;
            var selectedItems = param as System.Collections.IList;
            if (selectedItems == null || selectedItems.Count != 1)
                return null;
            return selectedItems[0] as ListViewItem;
        }

        /// <summary>
        /// The one tree whose flag is true keeps the item, and every other tree's selection is set
        /// to null, so at most one tree shows a selection. When no flag is true, all selections are
        /// cleared; a null item leaves them all untouched.
        /// </summary>
        private void UpdateSelection(ListViewItem item, bool root, bool favourites, bool recents, bool checkedout,
            bool awaiting, bool subscriptions)
        {
            if (item == null) return;

            BrasarioTreeSelectedItem = root ? item : null;
            FavouritesTreeSelectedItem = favourites ? item : null;
            RecentsTreeSelectedItem = recents ? item : null;
            CheckedOutTreeSelectedItem = checkedout ? item : null;
            AwaitingAddTreeSelectedItem = awaiting ? item : null;
            SubscriptionsTreeSelectedItem = subscriptions ? item : null;
        }
    }
}

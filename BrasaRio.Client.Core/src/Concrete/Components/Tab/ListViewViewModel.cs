/*
 * Drives one tab's file list. It loads a folder's contents or search results from the folder and
 * search services into FlatItems, a flat collection in which an expanded folder's child rows
 * follow its own row. It keeps selection, sort order, context menu and status text in step with
 * those rows. Most work starts from message-hub messages filtered by TabId, such as
 * ShowFolderRequested, RefreshRequested and NavigateFolderRequested, which lead to ShowFolder,
 * LoadModel and Load, or to RefreshFull and Refresh. The state these share is the current folder
 * path, the selected rows, the per-folder child cache and the remembered sort column, and both
 * LoadModel and RefreshFull re-sort the rows and re-mark the selection. Copy, move, paste and
 * double-click actions go through CommandHelper and the folder service, then reload either the
 * whole list or only the destination folder's children.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.DialogsControls;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Core.Models.Tags;
using BrasaRio.Localizations.Properties.Client;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Pipeline.HostViews;
using BrasaRio.Pipeline.HostViews.Extensions;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Preferences;
using static System.String;
using BrasaRio.WebDavClient.Models;
using ListViewItem = BrasaRio.Services.Models.ListViewItem;
using CommandBinding = BrasaRio.Client.Core.Models.CommandBinding;
using ApplicationCommands = BrasaRio.Client.Core.Models.ApplicationCommands;


namespace BrasaRio.Client.Core.Concrete.Components.Tab
{
    public class ListViewViewModel : BaseTabViewModel
    {
        /// <summary>
        /// Held only while LoadModel assigns a new FlatItems collection; no other code in this
        /// class takes this lock.
        /// </summary>
        private readonly object lockForFlatItems = new object();
        private readonly IFoldersService folderService;
        private readonly IDialogsService dialogsService;
        private readonly CommandHelper commandHelper;
        private readonly IMessageHub messageHub;
        private readonly ICommandProvider commandProvider;
        private readonly HistoryHelper historyHelper;
        private readonly Lazy<ITabsService> tabsLazyService;
        private readonly ITabsService tabsService;
        private readonly GridSelectionHelper gridSelectionHelper;
        private readonly ISearchService searchService;
        private readonly IPreferencesService preferencesService;
        private readonly IVersionService versionService;
        private readonly IApplicationService applicationService;
        private readonly IUiPreferencesService uiPreferencesService;
        private readonly ProgressHelper progressHelper;
        private readonly IFileSystemHelper fileSystemHelper;
        private readonly IPluginManager pluginManager;
        /// <summary>
        /// Child rows already fetched for a folder row, keyed by that row object. LoadChildren
        /// reuses an entry instead of browsing the server again. RefreshFull clears the whole
        /// cache, while Copy, CopyAll, Move and Refresh drop single entries so that the next
        /// expansion fetches those children again.
        /// </summary>
        private readonly Dictionary<ListViewItemElement, List<ListViewItemElement>> cacheItems;
        /// <summary>
        /// Two alternatives for the same copy-link slot: the plain entry copies the universal link
        /// directly, the other opens a submenu offering both link kinds. CheckPreferences puts one
        /// of them at position 2 of the menu currently shown, depending on the IsXBrasario
        /// preference.
        /// </summary>
        private readonly MenuItem copyLinkClipboardMenuItem;
        private readonly MenuItem copyLinkXBrasarioMenuItem;
        private readonly IContext context;

        /// <summary>
        /// Set by each Sort call that finds its column, holding the column's display name and the
        /// direction it had before toggling. RefreshFull and LoadChildren re-sort with it, so they
        /// depend on an earlier successful Sort.
        /// </summary>
        private ColumnSortable currentSortingColumn;
        /// <summary>
        /// True while ClearSelection resets IsSelected on the rows, so that SelectionChanged
        /// ignores those writes instead of removing items from SelectedItems one at a time and
        /// publishing a status for each.
        /// </summary>
        private bool isClearCalled;
        private AdvancedSearchViewModel advancedSearch;
        /// <summary>
        /// Receives a signal each time IsLoading turns true. The delayed subscription at the end of
        /// the constructor uses it to show the block screen only for loads that are still running
        /// later.
        /// </summary>
        private readonly Subject<object> blockScreenRequests = new Subject<object>();
        /// <summary>
        /// SerialDisposable holders: LoadPreferences assigns a new subscription on every call, and
        /// the assignment disposes the previous one, so reloading preferences never leaves
        /// duplicate selection handlers behind.
        /// </summary>
        private readonly SerialDisposable tabSelectionSubscription = new SerialDisposable();
        private readonly SerialDisposable markSelectionSubscription = new SerialDisposable();

        /// <summary>
        /// Taken from the RunSearch flag of the last handled ShowFolderRequested. Load executes the
        /// search only when it is set; otherwise a search view opens with an empty result list.
        /// </summary>
        private bool runSearch;
        /// <summary>
        /// True when the folder was opened from a link. MarkSelected then applies the
        /// ActionLinkClick preference to each row it selects.
        /// </summary>
        private bool fromLink;

        /// <summary>
        /// True when the listing style is Separated. Sort passes it to ItemComparer, so a change
        /// takes effect at the next sort.
        /// </summary>
        private bool foldersFirstPreference;

        public AdvancedSearchViewModel AdvancedSearch
        {
            get => advancedSearch;
            set
            {
                advancedSearch = value;
                OnNotifyPropertyChanged(nameof(AdvancedSearch));
            }
        }

        public SpinnerViewModel SpinnerModel { get; set; }

        /// <summary>
        /// Loaded from UI preferences in the background. LoadModel reads ShowAdmin and ShowEvery
        /// from it to decide CanMoveOutside, and the field stays null until the first load
        /// finishes.
        /// </summary>
        private ShownFoldersPreferences shownFoldersPreferences;

        /// <summary>
        /// Entries that ProcessSelectionChanges removes and reinserts on every selection change
        /// instead of keeping them in the built menus. The enclosing-folder entry appears only for
        /// a single selected search result, and the delete entry only inside the trash.
        /// </summary>
        private MenuItem enclosingMenuItem;
        private MenuItem deleteMenuItem;

        /// <summary>
        /// The two context menu variants: the first is shown when exactly one document is selected,
        /// the second for any other selection. ConstructContextMenu replaces both collections, and
        /// plugin entries are appended to them afterwards.
        /// </summary>
        private ObservableCollection<MenuItem> fileMenuItem;
        private ObservableCollection<MenuItem> fileFolderMenuItem;

        public BlockScreenViewModel BlockScreenModel
        {
            get
            {
                return blockScreenModel;
            }
            set
            {
                blockScreenModel = value;
                // Re-evaluates the empty-folder message. During construction FlatItems is still
                // null, so this returns without reading AdvancedSearch, which is only assigned
                // later.
                ValidateEmptyMessage();
                OnNotifyPropertyChanged(nameof(BlockScreenModel));
            }
        }

        private BlockScreenViewModel blockScreenModel;

        private bool isLoading;

        /// <summary>
        /// Acts only on a real change. Turning true signals blockScreenRequests, and the block
        /// screen becomes busy only if loading is still on 2.5 seconds later; turning false clears
        /// it at once. Example: a load lasting one second never shows it, and a load lasting four
        /// seconds shows it from 2.5 to 4 seconds.
        /// </summary>
        private bool IsLoading
        {
            get => isLoading;
            set
            {
                if (value != isLoading)
                {
                    isLoading = value;
                    if (isLoading)
                    {
                        blockScreenRequests.OnNext(null);
                    }
                    else
                    {
                        BlockScreenModel.IsBusy = false;
                    }
                }
            }
        }

        /// <summary>
        /// Text of the current folder path. Load writes it, and RootPath, SelectedPath, LoadColumns
        /// and RefreshFull build their descriptors from it; a RefreshRequested that carries NewPath
        /// also replaces it.
        /// </summary>
        private string path;

        public bool DoubleClicked { get; set; }
        public ObservableCollection<ListViewItemElement> SelectedItems { get; set; }
        public bool RootChanged { get; set; }

        /// <summary>
        /// Points at the single selected row, or at the current folder when no row or more than one
        /// row is selected. A refresh to a new path sets it to null.
        /// </summary>
        public ObjectDescriptor SelectedPath { get; private set; }

        private bool IsReadOnlyFolder { get; set; }

        public ExtendedObjectDescriptor RootPath
        {
            get
            {
                // Builds a new descriptor from path on every read, so comparisons with
                // RootPath.Path always use the folder that the latest Load stored.
                return new ExtendedObjectDescriptor { Path = new DavPath(path), IsAdminFolder = rootIsAdminFolder, IsReadOnly = IsReadOnlyFolder};
            }
        }

        private bool rootIsAdminFolder;

        public bool ViewEmptyMessage
        {
            get => viewEmptyMessage;
            set
            {
                viewEmptyMessage = value;
                OnNotifyPropertyChanged(nameof(ViewEmptyMessage));
            }
        }

        public string EmptyMessage
        {
            get => emptyMessage;
            set
            {
                emptyMessage = value;
                OnNotifyPropertyChanged(nameof(EmptyMessage));
            }
        }

        private bool viewEmptyMessage;
        private string emptyMessage;

        public bool CanMoveUp { get; private set; }
        public bool CanMoveDown { get; private set; }
        public bool CanMoveOutside { get; private set; }
        public List<ITagDescriptor> CurrentColumns { get; private set; }

        public ICommand DataGridDoubleClick { get; private set; }
        public ICommand ExpandCommand { get; private set; }

        public ICommand MoveCommand { get; private set; }
        public ICommand CopyCommand { get; private set; }
        public ICommand CopyAllCommand { get; private set; }
        public ICommand SortCommand { get; private set; }
        public ICommand QuickLookCommand { get; private set; }

        public ColumnSortable SortingColumn
        {
            get => sortingColumn;
            set
            {
                sortingColumn = value;
                OnNotifyPropertyChanged(nameof(SortingColumn));
            }
        }

        private ItemsChangeObservableCollection<ListViewItemElement> flatItems;

        private ColumnSortable sortingColumn;
        private ObservableCollection<ColumnSortable> columns;
        private ObservableCollection<MenuItem> contextMenuItems;
        private bool focusGrid;
        private bool allowFileDrop;
        private bool highlightCheckout;

        private ActionOnFileDoubleClickType actionFileDoubleClick;
        private ActionOnFileDoubleClickType actionLinkClick;

        private DateFormatType preferredDateFormat;
        private SecondaryBreadCrumbsViewModel secondaryBreadCrumbsViewModel;
        private bool isNavigating;

        /// <summary>
        /// Clears the selection without per-row handling: isClearCalled makes SelectionChanged skip
        /// the IsSelected writes below. Afterwards SelectedPath points at the current folder, and
        /// FlatItems is announced again so the grid rebinds.
        /// </summary>
        public void ClearSelection()
        {
            isClearCalled = true;
            if (FlatItems != null)
            {
                SelectedItems?.Clear();

                SelectedPath = new ObjectDescriptor {Path = new DavPath(path), IsReadOnly = IsReadOnlyFolder};

                foreach (var item in FlatItems)
                {
                    item.IsSelected = false;
                }
                isClearCalled = false;
                // The zero-selected status is published only for the active tab and outside
                // search; Search publishes its own status text for results.
                if (tabsService.ActiveTabId == TabId && AdvancedSearch.SearchView == null)
                {
                    messageHub.Publish(new StatusUpdated
                    {
                        StatusText = CoreTerms.Common_StatusText_0Selected
                    });
                }

                OnNotifyPropertyChanged(nameof(FlatItems));
            }
        }

        public ObservableCollection<ColumnSortable> Columns
        {
            get => columns;
            set
            {
                columns = value;
                OnNotifyPropertyChanged(nameof(Columns));
            }
        }

        public ItemsChangeObservableCollection<ListViewItemElement> FlatItems
        {
            get => flatItems;
            set
            {
                flatItems = value;
                OnNotifyPropertyChanged(nameof(FlatItems));
            }
        }

        public ObservableCollection<MenuItem> ContextMenuItems
        {
            get => contextMenuItems;
            set
            {
                contextMenuItems = value;
                OnNotifyPropertyChanged(nameof(ContextMenuItems));
            }
        }

        public bool FocusGrid
        {
            get { return focusGrid; }
            set
            {
                focusGrid = value;
                OnNotifyPropertyChanged(nameof(FocusGrid));
            }
        }

        public bool AllowFileDrop
        {
            get { return allowFileDrop; }
            set
            {
                allowFileDrop = value;
                OnNotifyPropertyChanged(nameof(AllowFileDrop));
            }
        }

        public bool HighlightCheckout
        {
            get { return highlightCheckout; }
            set
            {
                highlightCheckout = value;
                OnNotifyPropertyChanged(nameof(HighlightCheckout));
            }
        }

        public ActionOnFileDoubleClickType ActionFileDoubleClick
        {
            get => actionFileDoubleClick;
            set
            {
                actionFileDoubleClick = value;
                OnNotifyPropertyChanged(nameof(ActionFileDoubleClick));
            }
        }

        public ActionOnFileDoubleClickType ActionLinkClick
        {
            get => actionLinkClick;
            set
            {
                actionLinkClick = value;
                OnNotifyPropertyChanged(nameof(ActionLinkClick));
            }
        }

        public DateFormatType PreferredDateFormat
        {
            get => preferredDateFormat;
            set
            {
                preferredDateFormat = value;
                OnNotifyPropertyChanged(nameof(PreferredDateFormat));
            }
        }

        public View SearchView { get; set; }
        public ObservableCollection<CommandBinding> CommandBindings { get; set; }

        public SecondaryBreadCrumbsViewModel SecondaryBreadCrumbsViewModel
        {
            get => secondaryBreadCrumbsViewModel;
            set
            {
                secondaryBreadCrumbsViewModel = value;
                OnNotifyPropertyChanged(nameof(SecondaryBreadCrumbsViewModel));
            }
        }

        public bool IsNavigating
        {
            get => isNavigating;
            set
            {
                isNavigating = value;
                OnNotifyPropertyChanged(nameof(IsNavigating));
            }
        }

        /// <summary>
        /// Wires the view model in a fixed order: dependencies, background preference loading,
        /// commands, message subscriptions, the context menus, and finally the plugin menu entries.
        /// The plugin entries must come after ConstructContextMenu because that method replaces the
        /// menu collections created below.
        /// </summary>
        public ListViewViewModel(ICommandProvider commandProvider, IFoldersService folderService, CommandHelper commandHelper, IMessageHub messageHub,
            HistoryHelper historyHelper, ITabsService tabsService, ISearchService searchService, GridSelectionHelper gridSelectionHelper,
            AdvancedSearchViewModel advancedSearch, Lazy<ITabsService> tabsLazyService, IPreferencesService preferencesService,
            IVersionService versionService, IApplicationService applicationService, IDialogsService dialogsService, IUiPreferencesService uiPreferencesService,
            SpinnerViewModel spinnerModel, ProgressHelper progressHelper, BlockScreenViewModel blockScreenModel, SecondaryBreadCrumbsViewModel secondaryBreadCrumbsViewModel,
            IContext context, IFileSystemHelper fileSystemHelper, IPluginManager pluginManager)
        {
            this.tabsLazyService = tabsLazyService;
            this.folderService = folderService;
            this.messageHub = messageHub;
            this.commandProvider = commandProvider;
            this.commandHelper = commandHelper;
            this.historyHelper = historyHelper;
            this.tabsService = tabsService;
            this.gridSelectionHelper = gridSelectionHelper;
            this.searchService = searchService;
            this.preferencesService = preferencesService;
            this.versionService = versionService;
            this.applicationService = applicationService;
            this.dialogsService = dialogsService;
            this.uiPreferencesService = uiPreferencesService;
            this.progressHelper = progressHelper;
            this.fileSystemHelper = fileSystemHelper;
            this.pluginManager = pluginManager;
            this.context = context;

            SpinnerModel = spinnerModel;
            BlockScreenModel = blockScreenModel;
            // The block screen starts busy with a loading label. It stays busy until IsLoading
            // first changes to true and back to false, because the IsLoading setter acts only on
            // changes.
            BlockScreenModel.LabelText = CoreTerms.Common_Message_Loading;
            BlockScreenModel.IsBusy = true;
            AdvancedSearch = advancedSearch;

            SelectedItems = new ObservableCollection<ListViewItemElement>();
            cacheItems = new Dictionary<ListViewItemElement, List<ListViewItemElement>>();
            ContextMenuItems = new ObservableCollection<MenuItem>();
            fileFolderMenuItem = new ObservableCollection<MenuItem>();
            fileMenuItem = new ObservableCollection<MenuItem>();

            RegisterForDispose(BlockScreenModel);
            RegisterForDispose(SpinnerModel);
            RegisterForDispose(AdvancedSearch);
            RegisterForDispose(tabSelectionSubscription);
            RegisterForDispose(markSelectionSubscription);
            copyLinkClipboardMenuItem = new MenuItem {Name = CoreTerms.Common_Menu_CopyLinkToClipboard, Action = commandHelper.CopyUniversalLinkToClipboardCommand};
            copyLinkXBrasarioMenuItem = new MenuItem {Name = CoreTerms.Common_Menu_CopyLinkToClipboard, MenuItems =
                new ObservableCollection<MenuItem>
                {
                    new MenuItem{Name = CoreTerms.Common_Menu_Universal, Action = commandHelper.CopyUniversalLinkToClipboardCommand},
                    new MenuItem{Name = CoreTerms.Common_Menu_XBrasario, Action = commandHelper.CopyLinkToClipboardCommand}
                }
            };

            // Preferences load in the background without being awaited, so they can finish before
            // or after the menus below are built. CheckPreferences skips menu edits while
            // ContextMenuItems is still the empty collection created above. LoadPreferences ends
            // with RefreshFull, which does nothing while FlatItems is null.
            Task.Run(async () =>
                {
                    await LoadPreferences().ConfigureAwait(false);
                    await LoadShownFoldersPreferences().ConfigureAwait(false);
                }
            );

            SecondaryBreadCrumbsViewModel = secondaryBreadCrumbsViewModel;
            RegisterForDispose(SecondaryBreadCrumbsViewModel);
            SecondaryBreadCrumbsViewModel.MaxLengthPath = 170;
            SecondaryBreadCrumbsViewModel.MaxLengthName = 30;

            CreateCommands();
            RegisterSubscriptions();
            ConstructContextMenu();
            AddPluginsContextMenuItems();

            // Handled on the dispatcher thread. A load appends plugin entries again; an unload
            // disposes the plugin commands held by both menus, including those in nested submenus.
            var pluginSub = messageHub.Messages<PluginsLoaded>().ObserveOnDispatcher().Subscribe(x =>
            {
                if (x.IsLoaded)
                {
                    AddPluginsContextMenuItems();
                }
                else
                {
                    DisposePluginMenuItems(fileFolderMenuItem);
                    DisposePluginMenuItems(fileMenuItem);
                }
            });

            RegisterForDispose(pluginSub);

            // Disposes plugin commands in both menus when this view model is disposed.
            DisposingEvent += (sender, args) =>
                              {
                                  DisposePluginMenuItems(fileFolderMenuItem);
                                  DisposePluginMenuItems(fileMenuItem);
                              };

            // Binds the standard paste, copy and select-all commands for the grid. Paste here
            // checks only the clipboard through CheckPaste(false), whereas the file menu's Paste
            // entry also checks the target. Copy is enabled when at least one row is selected.
            CommandBindings = new ObservableCollection<CommandBinding>
                              {
                                  new CommandBinding
                                      {
                                          ApplicationCommand = ApplicationCommands.Paste,
                                          Command = commandProvider.CreateRelayCommand(o => CheckPaste(false), Paste)
                                      },
                                  new CommandBinding
                                      {
                                          ApplicationCommand = ApplicationCommands.Copy,
                                          Command = commandProvider.CreateRelayCommand(o => CheckCopy(), CopySelectedItemsToClipboard)
                                      },
                                  new CommandBinding
                                      {
                                          ApplicationCommand = ApplicationCommands.SelectAll,
                                          Command = this.commandProvider.CreateRelayCommand( o =>
                                              {
                                                  // Marks every row, including children of expanded
                                                  // folders, then assigns the same collection back to
                                                  // FlatItems to raise a change notification. The
                                                  // status counts all rows, so three top rows plus two
                                                  // expanded children report five.
                                                  var flatItems = FlatItems;
                                                  foreach (var item in flatItems)
                                                  {
                                                      item.IsSelected = true;
                                                  }
                                                  FlatItems = flatItems;
                                                  if (AdvancedSearch.SearchView == null)
                                                  {
                                                      messageHub.Publish(new StatusUpdated { StatusText = $"{FlatItems.Count} {CoreTerms.Common_StatusText_Selected}"});
                                                  }
                                              })
                                      }
                              };

            // The delayed check reads IsLoading again when it fires, so a signal from a load that
            // has already finished has no effect unless another load is running at that moment.
            Observable.Delay(blockScreenRequests, TimeSpan.FromSeconds(2.5)).Subscribe(x =>
            {
                if (IsLoading)
                {
                    BlockScreenModel.IsBusy = true;
                }
            });
        }


        /// <summary>
        /// Walks the menu tree depth first and disposes each action that is a plugin command. The
        /// null check ends the recursion at items without submenus. The items themselves stay in
        /// the collections.
        /// </summary>
        private void DisposePluginMenuItems(IEnumerable<MenuItem> menuItems)
        {
            if (menuItems == null)
            {
                return;
            }
            foreach (var item in menuItems)
            {
                (item.Action as IPluginCommand)?.Dispose();
                DisposePluginMenuItems(item.MenuItems);
            }
        }

        /// <summary>
        /// Appends plugin entries at the end of both menus, so the fixed positions used by
        /// CheckPreferences and ProcessSelectionChanges are not shifted. Example: with a compare
        /// extension and a custom-footer plugin but no plugin menu items or unpack command, the
        /// file menu gets a separator, Print Special and the Compare submenu, and the file/folder
        /// menu is left unchanged.
        /// </summary>
        private void AddPluginsContextMenuItems()
        {
            var pluginContextMenuItems = pluginManager.PluginsContextMenuItems;
            var pluginCommand = pluginManager.FindPluginCommand(PluginType.UnpackEmail);
            var pluginExtension = pluginManager.FindPluginExtension<ICompareExtension>();
            var printPlugin = pluginManager.FindPlugin(PluginType.CustomFooter);

            // Evaluated as (plugin menu items exist) or (an unpack-email command exists); in that
            // case both menus get a separator, while a compare extension alone adds one only to
            // the file menu.
            if (pluginContextMenuItems != null && pluginContextMenuItems.Any() || pluginCommand != null)
            {
                fileFolderMenuItem.Add(new MenuSeparator());
                fileMenuItem.Add(new MenuSeparator());
            }
            else if(pluginExtension != null)
            {
                fileMenuItem.Add(new MenuSeparator());
            }

            if (printPlugin != null)
            {
                fileMenuItem.Add(new MenuItem {Name = CoreTerms.Menu_Item_PrintSpecial, Action = commandHelper.PrintSpecial});
            }


            if (pluginExtension != null)
            {
                // Compare appears only in the file menu, as a submenu whose second entry is bound
                // to EmptyCommand.
                var compareMenuItem = new MenuItem
                {
                    Name = CoreTerms.Menu_Item_Compare,
                    MenuItems = new ObservableCollection<MenuItem>
                    {
                        new MenuItem {Name = CoreTerms.Menu_Item_StartNewCompare, Action = commandHelper.StartCompare},
                        new MenuItem {Name = CoreTerms.Menu_Item_CompareNotStarted, Action = commandHelper.EmptyCommand}
                    }
                };
                fileMenuItem.Add(compareMenuItem);
            }

            if (pluginCommand != null)
            {
                // The same menu item instance goes into both menus, so disposing or changing it
                // affects both.
                var unpackEmailMenuItem = new MenuItem
                {
                    Name = CoreTerms.Menu_Item_UnpackEmail,
                    Action = commandHelper.UnpackEmailCommand
                };
                fileMenuItem.Add(unpackEmailMenuItem);
                fileFolderMenuItem.Add(unpackEmailMenuItem);
            }

            // Plugin-supplied items are shared by both menus in the same way.
            if (pluginContextMenuItems != null && pluginContextMenuItems.Any())
            {
                foreach (var item in pluginContextMenuItems)
                {
                    fileMenuItem.Add(item);
                    fileFolderMenuItem.Add(item);
                }
            }
        }

        /// <summary>
        /// The argument is ignored; the application service decides what is copied.
        /// </summary>
        public void CopySelectedItemsToClipboard(object dataObject)
        {
            applicationService.CopyItemsToClipboard();
        }

        private bool CheckCopy()
        {
            return SelectedItems.Count > 0;
        }

        /// <summary>
        /// Requires clipboard content and, from the context menu, also a single folder target. In
        /// single-tab mode that target is this list's own selection, which must be one Folder.
        /// Otherwise the tab service's active selection must be one item of a folder kind, which
        /// includes home, contents and trash folders. Example: two selected folders disable the
        /// entry even with files on the clipboard.
        /// </summary>
        public bool CheckPaste(bool fromContextMenu)
        {
            bool result = applicationService.CheckClipboard();
            if (fromContextMenu)
            {
                if (tabsService.SingleTab)
                {
                    result &= SelectedItems.Count == 1 && SelectedItems[0].Type == ObjectType.Folder;
                }
                else
                {
                    result &= tabsService.ActiveSelection.Count == 1 && (tabsService.ActiveSelection[0].Type == ObjectType.Folder ||
                                                                         tabsService.ActiveSelection[0].Type == ObjectType.HomeFolder ||
                                                                         tabsService.ActiveSelection[0].Type == ObjectType.ContentsFolder ||
                                                                         tabsService.ActiveSelection[0].Type == ObjectType.TrashFolder);
                }
            }
            return result;
        }

        /// <summary>
        /// Pastes into the single selected folder, or into the current folder for any other
        /// selection. Two checks stop with an information dialog: pasting a folder onto itself, and
        /// pasting a folder into the folder that already contains it. Names starting with a slash
        /// are treated as server paths and copied on the server; otherwise the names and in-memory
        /// contents go to AddFiles as local files.
        /// </summary>
        public async void Paste(object o)
        {
            var fileNames = applicationService.GetClipboardFileNames();
            var folders = fileNames.Select(filePath => new ObjectDescriptor {Path = new DavPath(filePath)}).ToList();
            var fileContents = applicationService.GetClipboardFiles();
            var destinationFolder = (SelectedItems.Count == 1 && SelectedItems[0].Type == ObjectType.Folder)
                ? SelectedItems[0]
                : new ListViewItemElement {Path = RootPath.Path};


            if (folders.Any(obj => obj.Type == ObjectType.Folder && destinationFolder.IsEqualsTo(obj)))
            {
                dialogsService.Information(new InformationParameters
                {
                    Text = ClientTerms.InformationDialog_PasteFolderToDestinationFolder
                });
                return;
            }

            var rootParents = folders.Where(folder => folder.Type == ObjectType.Folder && folder.Parent != null).Select(folder => folder.Parent);
            if (rootParents.Any(parent => parent.IsEqualsTo(destinationFolder)))
            {
                dialogsService.Information(new InformationParameters
                {
                    Text = ClientTerms.InformationDialog_PasteFolderToTheSameParent
                });
                return;
            }
            
            // One server-style name is enough to send the whole clipboard through Copy; a
            // clipboard mixing both kinds is not split.
            if (fileNames.Any(f => f.StartsWith("/")))
            {
                var dragDropData = new TreeDragDropMoveData
                {
                    Destination = destinationFolder,
                    Items = fileNames.Select(f => new ListViewItemElement(f)).ToList()
                };
                await Copy(dragDropData).ConfigureAwait(false);
                return;
            }

            await AddFiles(fileNames, destinationFolder, fileContents).ConfigureAwait(false);
        }

        /// <summary>
        /// Edits only the menu that ContextMenuItems currently shows, and only once it has entries.
        /// The download entry is found by name, inserted at position 12 when menu downloads are
        /// allowed, and removed when they are not. Position 2 is then overwritten with one of the
        /// two copy-link items; in both built menus that slot holds the copy-link entry, and the
        /// Shares entry inserted at 4 or 5 does not move it.
        /// </summary>
        private void CheckPreferences(Preferences preferencesToCheck)
        {
            var copyToDownloadsMenuOption = ContextMenuItems.FirstOrDefault(m => m.Name == CoreTerms.Common_Menu_Download);
            if (ContextMenuItems.Count > 0)
            {
                if (preferencesToCheck.IsAllowViaMenuOption && copyToDownloadsMenuOption == null)
                {
                    ContextMenuItems.Insert(12, new MenuItem { Name = CoreTerms.Common_Menu_Download, Action = commandHelper.DownloadFilesCommand });
                }

                if (!preferencesToCheck.IsAllowViaMenuOption && copyToDownloadsMenuOption != null)
                {
                    ContextMenuItems.Remove(copyToDownloadsMenuOption);
                }

                ContextMenuItems[2] = preferencesToCheck.IsXBrasario ? copyLinkXBrasarioMenuItem : copyLinkClipboardMenuItem;
            }
        }

        /// <summary>
        /// Shows the empty message only when the list exists and has no rows, worded for either a
        /// folder or a search. When rows exist, the message is hidden but its text is kept. A null
        /// FlatItems leaves both properties unchanged.
        /// </summary>
        private void ValidateEmptyMessage()
        {
            if (FlatItems != null)
            {
                if (FlatItems.Count == 0)
                {
                    if (AdvancedSearch.SearchView == null)
                    {
                        EmptyMessage = CoreTerms.Common_Message_ThisFolderIsEmpty;
                        ViewEmptyMessage = true;
                    }
                    else if (AdvancedSearch.SearchView != null)
                    {
                        EmptyMessage = CoreTerms.Common_Message_NoFilesOrFoldersFound;
                        ViewEmptyMessage = true;
                    }
                }
                else
                {
                    ViewEmptyMessage = false;
                }
            }
        }

        /// <summary>
        /// The drag-and-drop commands cast their parameter with as, so a parameter of another type
        /// reaches Move, Copy or CopyAll as null. SortCommand passes the clicked column name to the
        /// one-argument Sort, which toggles that column's direction.
        /// </summary>
        private void CreateCommands()
        {
            ExpandCommand = commandProvider.CreateRelayCommand(async o =>
            {
                await Expand(o).ConfigureAwait(false);
            });
            MoveCommand = commandProvider.CreateRelayCommand(async o =>
            {
                await Move(o as TreeDragDropMoveData).ConfigureAwait(false);
            });
            CopyCommand = commandProvider.CreateRelayCommand(async o =>
            {
                await Copy(o as TreeDragDropMoveData).ConfigureAwait(false);
            });
            CopyAllCommand = commandProvider.CreateRelayCommand(async o =>
            {
                await CopyAll(o as TreeDragDropMoveData).ConfigureAwait(false);
            });
            SortCommand = commandProvider.CreateRelayCommand(Sort);
            // A folder row opens in this tab. Anything else, including a parameter that is not a
            // row, follows the file double-click preference, with a null item when the cast fails.
            DataGridDoubleClick = commandProvider.CreateRelayCommand(parameters =>
            {
                if (parameters != null)
                {
                    var parametersListElement = parameters as ListViewItemElement;
                    if (parameters is ListViewItemElement && parametersListElement.Type == ObjectType.Folder)
                    {
                        NavigateInside(parameters);
                    }
                    else
                    { 
                        HandleActionClick(ActionFileDoubleClick, parameters as ListViewItemElement);
                    }
                }
            });
            QuickLookCommand = commandHelper.QuickLookCommand;
        }

        /// <summary>
        /// Loads nothing itself: it publishes ShowFolderRequested for this tab, and the sampled
        /// subscription in RegisterSubscriptions does the loading. IsAdmin is always a definite
        /// true or false here, so that handler never asks the folder service whether the folder is
        /// an admin folder.
        /// </summary>
        private void NavigateInside(object parameters)
        {
            RootChanged = true;
            messageHub.Publish(new ShowFolderRequested
            {
                TabId = TabId,
                Folder = new ObjectDescriptor
                {
                    Path = (parameters as ListViewItemElement)?.Path,
                    IsReadOnly = (parameters is ListViewItemElement) && (parameters as ListViewItemElement).IsReadOnly
                },
                IsAdmin = (parameters as ListViewItemElement)?.IsAdminFolder == true ? true : false
            });
        }

        /// <summary>
        /// A single selected row that is checked out is always opened, whatever the preference.
        /// Otherwise the preference decides: open details for edit or view, ask first, quick look,
        /// check out once CanCheckoutObject passes, download, or do nothing. Only
        /// AskDefaultDownload uses item, and calls from MarkSelected pass none. An enum value not
        /// listed throws.
        /// </summary>
        private void HandleActionClick(ActionOnFileDoubleClickType action, ListViewItemElement item = null)
        {
            DoubleClicked = true;

            if (SelectedItems?.Count == 1 && SelectedItems[0].IsCheckedOut)
            {
                OpenFile();
            }
            else
            {
                switch (action)
                {
                    case ActionOnFileDoubleClickType.InfoDefaultCheckout:
                        messageHub.Publish(new TabChangeRequest { TabId = TabId, Action = TabAction.OpenEditDetailsRequested});
                        break;
                    case ActionOnFileDoubleClickType.InfoDefaultDownload:
                        messageHub.Publish(new TabChangeRequest { TabId = TabId, Action = TabAction.OpenViewDetailsRequested });
                        break;
                    case ActionOnFileDoubleClickType.AskDefaultCheckout:
                        OpenFile();
                        break;
                    case ActionOnFileDoubleClickType.AskDefaultDownload:
                        dialogsService.Open(Dialog.OpenFileConfirmation, new OpenFileParameters
                        {
                            Action = TabAction.OpenViewDetailsRequested,
                            DoubleClickType = action,
                            File = item
                        });
                        break;
                    case ActionOnFileDoubleClickType.QuickLook:
                        commandHelper.QuickLookCommand.Execute(null);
                        break;
                    case ActionOnFileDoubleClickType.Checkout:
                        if (CanCheckoutObject())
                        {
                            commandHelper.CheckOutCommand.Execute(null);
                        }
                        break;
                    case ActionOnFileDoubleClickType.Download:
                        commandHelper.DownloadFilesCommand.Execute(null);
                        break;
                    case ActionOnFileDoubleClickType.Ignore:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// The subscriptions made here last until disposal. The ones filtered by TabId react only
        /// to messages for this tab, while refresh, preference, compare and shown-folder messages
        /// reach every tab.
        /// </summary>
        private void RegisterSubscriptions()
        {
            var subscriptionToFocus = messageHub
                .Messages<CommonChangeRequest>()
                .Where(e => e.Action == CommonAction.FocusOnList)
                .Subscribe(e =>
                    {
                        if (TabId == tabsService.ActiveTabId)
                        {
                            Focus();
                        }
                    }
                );
            RegisterForDispose(subscriptionToFocus);

            // Sample keeps only the latest request in each 600 millisecond window, so three folder
            // opens inside that time load only the last folder. Handling is then moved to the
            // dispatcher thread, where the bound collections are replaced.
            var subscriptionToShowFolder = messageHub
                .Messages<ShowFolderRequested>()
                .Where(e => e.TabId == TabId)
                .Sample(TimeSpan.FromMilliseconds(600))
                .ObserveOnDispatcher()
                .Subscribe( async (ShowFolderRequested e) =>
                    {
                        SelectedItems?.Clear();
                        messageHub.Publish(new CommonChangeRequest { Action = CommonAction.DisableButtons });
                        IsLoading = true;
                        fromLink = e.Action == OpenTabAction.OpenLink;
                        if (!IsNullOrEmpty(e.ViewId))
                        {
                            SecondaryBreadCrumbsViewModel.Title = CoreTerms.Viewing;
                            SecondaryBreadCrumbsViewModel.ListItem = RootPath;
                        }
                        // A ClearSearch request only installs an empty list with the selection
                        // handler attached; nothing is loaded and history is not touched.
                        if (e.Action?.HasFlag(OpenTabAction.ClearSearch) == true)
                        {
                            FlatItems = new ItemsChangeObservableCollection<ListViewItemElement>
                            {
                                PropertyChangedHandler = SelectionChanged
                            };
                        }
                        else
                        {

                            // History navigation: the current rows are saved under the old path
                            // before path changes. Folder, admin flag, search view, tab name and
                            // columns then come from the history entry, with an explicit IsAdmin
                            // taking precedence. Cached rows are reused and deselected when the
                            // entry has columns; without them the folder is loaded from the
                            // server.
                            if (e.LoadFromHistory)
                            {
                                historyHelper.UpdateItem(path, AdvancedSearch.SearchView?.Id, FlatItems, Columns);
                                path = e.Folder.Path.ToString();
                                IsReadOnlyFolder = e.Folder.IsReadOnly;
                                rootIsAdminFolder = e.IsAdmin ?? historyHelper.GetIfTabIsAdmin();
                                AdvancedSearch.SearchView = historyHelper.CurrentTabItem.CurrentItem.SearchView;
                                tabsService.ActiveTabName = historyHelper.CurrentTabItem.CurrentItem.Name;
                                Columns = historyHelper.GetColumns(AdvancedSearch.SearchView?.Id ?? path);
                                if (Columns == null)
                                {
                                    await ShowFolder(e.Folder).ConfigureAwait(false);
                                }
                                else
                                {
                                    FlatItems = historyHelper.GetItem(path);
                                    if (FlatItems.Count > 0)
                                    {
                                        foreach (var t in FlatItems)
                                        {
                                            t.IsSelected = false;
                                        }
                                    }
                                    messageHub.Publish(new TabChangeRequest
                                    {
                                        TabId = tabsService.ActiveTabId ?? Guid.Empty,
                                        Action = TabAction.NavigationForwardHistoryChanged
                                    });
                                }
                            }
                            else if (GetItemPath(e.Folder) != RootPath.Path || AdvancedSearch.SearchView != e.SearchView || e.SearchView != null)
                            {
                                // Reached when the target folder differs from the current one,
                                // when the search view changes, or whenever a search view is
                                // given. A request for the current folder, or for a document
                                // inside it, with no search falls to the last branch instead.
                                AdvancedSearch.SearchView = e.SearchView;
                                runSearch = e.Action?.HasFlag(OpenTabAction.RunSearch) == true;

                                if (!IsNullOrEmpty(e.Name))
                                {
                                    tabsService.ActiveTabName = e.Name;
                                }

                                var itemPath = GetItemPath(e.Folder);
                                // An explicit IsAdmin is used as given; only requests without one
                                // ask the folder service. This happens before ShowFolder, so
                                // LoadModel sees the new flag when it computes CanMoveOutside and
                                // writes history.
                                rootIsAdminFolder = e.IsAdmin ?? await folderService.FolderIsAdmin(ObjectDescriptor.Create(itemPath, e.Folder.IsReadOnly));
                                await ShowFolder(e.Folder).ConfigureAwait(false);

                                SearchView = e.SearchView;
                            }
                            else
                            {
                                // Same folder and no search: nothing is reloaded and only the
                                // requested item is selected, for example a document that lives in
                                // the current folder.
                                MarkSelected(new List<ObjectDescriptor> { e.Folder });

                            }
                        }
                        // Records the new location in the opened-tab entry of the active tab and
                        // saves all tabs, so the stored tab list reflects this navigation.
                        var openedTabs = tabsService.OpenedTabs;
                        var openedTab = openedTabs.FirstOrDefault(t => t.TabId == tabsService.ActiveTabId);
                        if (openedTab != null)
                        {
                            openedTab.Path = e.Folder.Path.ToString();
                            openedTab.IsReadOnly = e.Folder.IsReadOnly;
                            openedTab.ViewId = e.ViewId;
                            openedTab.Name = tabsService.ActiveTabName;
                            openedTab.IsAdmin = rootIsAdminFolder;
                            openedTab.Search = AdvancedSearch.SearchView;
                            tabsService.OpenedTabs = openedTabs;
                            await uiPreferencesService.SaveTabs(tabsService.OpenedTabs);
                        }

                        // Focus, loading state and buttons are restored only after all the steps
                        // above complete. IsLoading may already be false here, because Load clears
                        // it in its finally block.
                        Focus();
                        IsLoading = false;
                        messageHub.Publish(new CommonChangeRequest { Action = CommonAction.EnableButtons });
                        ValidateEmptyMessage();
                    }
                );
            RegisterForDispose(subscriptionToShowFolder);

            var subscriptionNavigateRequest = messageHub
                .Messages<NavigateFolderRequested>()
                .Where(e => e.TabId == TabId)
                .Subscribe(async e =>
                    {
                        // Up and Down move the selection by one row through GridSelectionHelper.
                        // Inside opens the selected folder only when exactly one row is selected.
                        switch (e.Move)
                        {
                            case Movement.Up:
                                gridSelectionHelper.Navigate(-1, SelectedItems, FlatItems);
                                break;
                            case Movement.Down:
                                gridSelectionHelper.Navigate(1, SelectedItems, FlatItems);
                                break;
                            case Movement.Inside:
                                if (SelectedItems.Count == 1)
                                {
                                    NavigateInside(SelectedItems[0]);
                                }
                                break;
                            case Movement.Outside:
                                // Going outside loads the parent of the current folder and passes
                                // the current folder as the selection argument.
                                var itemPath = new DavPath(path);
                                var item = new ListViewItemElement { Path = itemPath, IsReadOnly = IsReadOnlyFolder};
                                await ShowFolder(item.Parent, item).ConfigureAwait(false);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                );
            RegisterForDispose(subscriptionNavigateRequest);

            var subscriptionRefreshRequest = messageHub
                .Messages<RefreshRequested>()
                .Subscribe(async e =>
                    {
                        // Without a new path, a message with no changed objects refreshes this tab
                        // fully when it is addressed to this tab or to Guid.Empty, which every tab
                        // accepts. A message with changed objects refreshes only those rows, and
                        // only in the addressed tab.
                        if (IsNullOrEmpty(e.NewPath))
                        {
                            if (e.ChangedObjects == null && (e.TabId == TabId || e.TabId == Guid.Empty))
                            {
                                await RefreshFull(e.SelectedItems).ConfigureAwait(false);
                            }
                            else if (e.TabId == TabId)
                            {
                                await Refresh(e.ChangedObjects).ConfigureAwait(false);
                            }
                        }
                        else if (e.TabId == TabId)
                        {
                            // A new path for this tab replaces the folder state, resets the
                            // read-only flag to false, clears the selection and updates the
                            // breadcrumb before a full reload.
                            path = e.NewPath;
                            IsReadOnlyFolder = false;
                            SelectedItems?.Clear();
                            SelectedPath = null;
                            messageHub.Publish(new TabChangeRequest { TabId = TabId, Action = TabAction.SelectionChanged, BreadcrumbObject = RootPath});
                            await RefreshFull(e.SelectedItems).ConfigureAwait(false);
                        }
                        // Published for every RefreshRequested this tab receives, whichever tab
                        // the message was addressed to.
                        messageHub.Publish(new TabChangeRequest { Action = TabAction.SelectionChanged, TabId = TabId });
                    }
                );
            RegisterForDispose(subscriptionRefreshRequest);

            var subscriptionRemoveGridSelectedItemsRequest = messageHub
                .Messages<TabChangeRequest>()
                .Where(m => m.TabId == TabId && m.Action == TabAction.RemoveSelected)
                .Subscribe(e =>
                    {
                        // Move in another tab sends this after moving items dragged from here, so
                        // the rows this tab has selected disappear without a reload.
                        foreach (var item in SelectedItems)
                        {
                            FlatItems.Remove(item);
                        }
                    }
                );
            RegisterForDispose(subscriptionRemoveGridSelectedItemsRequest);

            var subscriptionPreferenceChange = messageHub
                .Messages<CommonChangeRequest>()
                .Where(m => m.Action == CommonAction.PreferencesChangeRequested)
                .Subscribe(async e =>
                    {
                        await LoadPreferences().ConfigureAwait(false);
                    }
                );
            RegisterForDispose(subscriptionPreferenceChange);

            var subscriptionCompareChange = messageHub
                .Messages<CompareMenuChangeRequested>()
                .Subscribe(e =>
                    {
                        // Replaces the entry named Common_Menu_Compare in the menu currently
                        // shown; the lookup passes null when that menu has no such entry.
                        commandHelper.ReplaceCompareMenuItem(ContextMenuItems.FirstOrDefault(m => m.Name == CoreTerms.Common_Menu_Compare), e.NewMenuItem);
                    }
                );
            RegisterForDispose(subscriptionCompareChange);

            var subscriptionShowAdminList = messageHub
                .Messages<CommonChangeRequest>()
                .Where((m => m.Action == CommonAction.ShowAdminFolderChanged || m.Action == CommonAction.ShowEveryFolderChanged))
                .Subscribe(async e =>
                    {
                        await LoadShownFoldersPreferences().ConfigureAwait(false);
                    }
                );
            RegisterForDispose(subscriptionShowAdminList);
        }

        /// <summary>
        /// Besides applying preferences, this replaces its selection-message subscriptions and runs
        /// a full refresh each time it is called.
        /// </summary>
        private async Task LoadPreferences()
        {
            var preferences = await Task.Run(() => preferencesService.Load()).ConfigureAwait(false);
            CheckPreferences(preferences);

            AllowFileDrop = preferences.IsAllowViaDragAndDrop;
            ActionFileDoubleClick = preferences.ActionFileDoubleClick;
            ActionLinkClick = preferences.ActionLinkClick;
            HighlightCheckout = preferences.IsHighlightCheckout;
            PreferredDateFormat = preferences.DateFormat;
            // Stored for ItemComparer, so a change of listing style takes effect at the next sort.
            foldersFirstPreference = preferences.FolderFileListingStyle == ListingType.Separated;

            // The filter compares against ActiveTabId on each message, so it reacts to selection
            // changes of whichever tab is active at that moment, not only this one.
            var subscriptionTab = messageHub
                .Messages<TabChangeRequest>()
                .Where(e => e.Action == TabAction.SelectionChanged && e.TabId == tabsService.ActiveTabId)
                .Subscribe(e =>
                    {
                        ProcessSelectionChanges();
                    }
                );
            tabSelectionSubscription.Disposable = subscriptionTab;

            // Every SelectionChangeRequest is applied, without a tab filter.
            var subscriptionSelection = messageHub
                .Messages<SelectionChangeRequest>()
                .Subscribe(e =>
                    {
                        MarkSelected(e.ObjectsToSelect);
                    }
                );
            markSelectionSubscription.Disposable = subscriptionSelection;

            await RefreshFull().ConfigureAwait(false);
        }

        private async Task LoadShownFoldersPreferences()
        {
            var uiPreferences = await Task.Run(() => uiPreferencesService.Load()).ConfigureAwait(false);
            shownFoldersPreferences = uiPreferences.ShownFolders;
        }


        private async Task RefreshFull()
        {
            await RefreshFull(null).ConfigureAwait(false);
        }

        /// <summary>
        /// Merges a fresh server listing into the existing rows instead of replacing the
        /// collection, so surviving rows keep their objects and bound state. Expanded folders are
        /// remembered and expanded again in the new listing after the child cache is cleared, which
        /// forces their children to be fetched again. A null view from Load leaves the rows
        /// unchanged.
        /// </summary>
        private async Task RefreshFull(List<ObjectDescriptor> selection)
        {
            if (FlatItems != null)
            {
                var expandedItems = FlatItems.Where(i => i.IsExpanded).ToList();
                cacheItems.Clear();

                var view = await Load(new ListViewItemElement { Path =new DavPath(path), IsReadOnly = IsReadOnlyFolder}).ConfigureAwait(false);
                if (view == null)
                {
                    return;
                }

                var result = new ObservableCollection<ListViewItemElement>(view.Items.Select(i => new ListViewItemElement(i)).ToList());
                Columns = new ObservableCollection<ColumnSortable>(view.Columns.Select(x => new ColumnSortable(x)));
                // Both lists are sorted with the remembered column, so the merge loop below
                // compares them in the same order.
                Sort(currentSortingColumn.DisplayName, currentSortingColumn.SortDirection, FlatItems);
                Sort(currentSortingColumn.DisplayName, currentSortingColumn.SortDirection, result);

                foreach (var item in expandedItems)
                {
                    var itemToExpand = result.FirstOrDefault(i => i.Path == item.Path);
                    if (itemToExpand != null)
                    {
                        itemToExpand.IsExpanded = true;
                        await LoadChildren(itemToExpand, result).ConfigureAwait(false);
                    }
                }

                // Rows whose path no longer appears in the new listing, collected before any
                // insertion.
                var itemsToRemove = FlatItems.Where(item => result.All(i => i.Path != item.Path)).ToList();

                // A row with the same path at the same index is updated in place; otherwise the
                // new row is inserted at that index, unless its path already exists elsewhere.
                // Example: rows [A, C] and listing [A, B, C] refresh A, insert B at 1, then
                // refresh C at index 2. Rows [A, B, C] and listing [A, C] insert nothing, and B is
                // removed below.
                for (var i = 0; i < result.Count; i++)
                {
                    if (i < FlatItems.Count && (FlatItems[i].Path == result[i].Path))
                    {
                        var itemToRefresh = FlatItems[i];
                        var refreshedItem = result[i];

                        if (itemToRefresh != null && refreshedItem != null)
                        {
                            RefreshItem(itemToRefresh, refreshedItem);
                        }
                    }
                    else if (i < FlatItems.Count)
                    {
                        if (FlatItems.FirstOrDefault(item => item.Path == result[i].Path) == null)
                        {
                            FlatItems.Insert(i, result[i]);
                        }
                    }
                    else
                    {
                        if (FlatItems.FirstOrDefault(item => item.Path == result[i].Path) == null)
                        {
                            FlatItems.Insert(i, result[i]);
                        }
                    }
                }

                // When the folder is now empty, every current row is queued for removal.
                if (result.Count == 0 && result.Count < FlatItems.Count)
                {
                    foreach (var item in FlatItems)
                    {
                        itemsToRemove.Add(item);
                    }
                }

                foreach (var item in itemsToRemove)
                {
                    FlatItems.Remove(item);
                }

                // Reapplies the caller's selection; with null, as after a preference reload,
                // nothing is marked.
                MarkSelected(selection);
            }

            ValidateEmptyMessage();
        }

        /// <summary>
        /// Copies server-side state onto an existing row object so that bindings to that row update
        /// in place; path, selection and level are not touched.
        /// </summary>
        private void RefreshItem(ListViewItemElement itemToRefresh, ListViewItem refreshedItem)
        {
            itemToRefresh.IsCheckedOut = refreshedItem.IsCheckedOut;
            itemToRefresh.Name = refreshedItem.Name;
            itemToRefresh.CheckedOutToMe = refreshedItem.CheckedOutToMe;
            itemToRefresh.BackgroundColor = refreshedItem.BackgroundColor;
            itemToRefresh.ForegroundColor = refreshedItem.ForegroundColor;
            itemToRefresh.IsAdminFolder = refreshedItem.IsAdminFolder;

            itemToRefresh.Tags = refreshedItem.Tags;
        }

        /// <summary>
        /// Also takes the child list and child flag from a freshly built row, then re-evaluates the
        /// empty message.
        /// </summary>
        private void RefreshItem(ListViewItemElement itemToRefresh, ListViewItemElement refreshedItem)
        {
            RefreshItem(itemToRefresh, refreshedItem as ListViewItem);
            itemToRefresh.HasChildren = refreshedItem.HasChildren;
            itemToRefresh.Children = refreshedItem.Children;
            ValidateEmptyMessage();         
        }

        /// <summary>
        /// Builds the file menu, used for a single selected document, and the file/folder menu,
        /// used for every other selection, then shows the file menu until the first selection
        /// change. With the Shares feature the same create-share item is inserted at 4 in the file
        /// menu, before Add To Favourites, and at 5 in the other menu, after it.
        /// </summary>
        private void ConstructContextMenu()
        {
            var createShare = new MenuItem { Name = CoreTerms.Menu_Item_CreateShare, Action = commandHelper.CreateShareCommand };
            enclosingMenuItem = new MenuItem { Name = CoreTerms.Menu_Item_OpenEnclosingFolder, Action = commandHelper.OpenEnclosingFolderCommand };
            deleteMenuItem = new MenuItem { Name = CoreTerms.Menu_Item_Delete, Action = commandHelper.DeleteCommand };

            // The file menu's Paste uses a relay command that checks clipboard and target through
            // CheckPaste(true), while the file/folder menu uses CommandHelper's PasteCommand.
            fileMenuItem = new ObservableCollection<MenuItem>(new Collection<MenuItem>
                                    {
                                        new MenuItem
                                        {
                                            Name = CoreTerms.Menu_Item_ShowInExplorer,
                                            Action = commandHelper.ShowInExplorerCommand
                                        },
                                        new MenuItem
                                        {
                                            Name = CoreTerms.Menu_Item_QuickLook,
                                            Action = commandHelper.QuickLookCommand
                                        },
                                        copyLinkClipboardMenuItem,
                                        new MenuItem
                                        {
                                            Name = CoreTerms.Menu_Item_MailAsAttachment,
                                            Action = commandHelper.MailAsAttachmentCommand
                                        },
                                        new MenuItem
                                        {
                                            Name = CoreTerms.Menu_Item_AddToFavourites,
                                            Action = commandHelper.AddToFavouritesCommand
                                        },
                                        new MenuSeparator(),
                                        new MenuItem
                                        {
                                            Name = CoreTerms.Menu_Item_Copy,
                                            Action = commandHelper.CopyCommand
                                        },
                                        new MenuItem
                                        {
                                            Name = CoreTerms.Menu_Item_Paste,
                                            Action = commandProvider.CreateRelayCommand(o => CheckPaste(true), Paste)
                                        },
                                        new MenuItem
                                        {
                                            Name = CoreTerms.Menu_Item_Rename,
                                            Action = commandHelper.OpenRenameCommand
                                        },
                                        new MenuItem
                                        {
                                            Name = CoreTerms.Menu_Item_Duplicate,
                                            Action = commandHelper.DuplicateCommand
                                        },
                                        new MenuItem
                                        {
                                            Name = CoreTerms.Menu_Item_UpdateDocumentTags,
                                            Action = commandHelper.UpdateDocumentTagsCommand
                                        },
                                        new MenuItem
                                        {
                                            Name = CoreTerms.Menu_Item_MoveToTrash,
                                            Action = commandHelper.MoveToTrashCommand
                                        },
                                        new MenuItem
                                        {
                                            Name = CoreTerms.Menu_Item_RestoreFromTrash,
                                            Action = commandHelper.RestoreFromTrashCommand
                                        },
                                        new MenuSeparator(),
                                        new MenuItem
                                        {
                                            Name = CoreTerms.Menu_Item_Download,
                                            Action = commandHelper.DownloadFilesCommand
                                        },
                                        new MenuItem
                                        {
                                            Name = CoreTerms.Menu_Item_VersionControl,
                                            MenuItems = new ObservableCollection<MenuItem>
                                            {
                                                new MenuItem
                                                {
                                                    Name = CoreTerms.Menu_Item_CheckOutToEditLock,
                                                    Action = commandHelper.CheckOutCommand
                                                },
                                                new MenuItem
                                                {
                                                    Name = CoreTerms.Menu_Item_UndoLockDiscardChanges,
                                                    Action = commandHelper.UndoCheckOutCommand
                                                },
                                                new MenuItem
                                                {
                                                    Name = CoreTerms.Menu_Item_CheckInToConfirmChanges,
                                                    Action = commandHelper.CheckInCommand
                                                }
                                            }
                                        },
                                        new MenuItem
                                        {
                                            Name = CoreTerms.Menu_Item_VersionHistory,
                                            Action = commandHelper.VersionHistoryCommand
                                        },
                                        new MenuSeparator(),
                                        new MenuItem
                                        {
                                            Name = CoreTerms.Menu_Item_Print,
                                            Action = commandHelper.PrintCommand
                                        },
                                        new MenuSeparator(),
                                        new MenuItem
                                        {
                                            Name = CoreTerms.Menu_Item_Subscribe,
                                            Action = commandHelper.SubscribeCommand
                                        },
                                        new MenuSeparator(),
                                         new MenuItem
                                        {
                                            Name = CoreTerms.Menu_Item_Permissions,
                                            Action = commandHelper.PermissionsCommand
                                        }
                                    });

            // Unlike the file menu, this one offers Open In Tab, a New submenu and folder
            // properties, and has no Quick Look, document tags, version history or print entries.
            fileFolderMenuItem = new ObservableCollection<MenuItem>(new Collection<MenuItem>
                                            {
                                                new MenuItem
                                                {
                                                    Name = CoreTerms.Menu_Item_OpenInTab,
                                                    Action = commandHelper.OpenInTabCommand
                                                },
                                                new MenuItem
                                                {
                                                    Name = CoreTerms.Menu_Item_ShowInExplorer,
                                                    Action = commandHelper.ShowInExplorerCommand
                                                },
                                                copyLinkClipboardMenuItem,
                                                new MenuItem
                                                {
                                                    Name = CoreTerms.Menu_Item_MailAsAttachment,
                                                    Action = commandHelper.MailAsAttachmentCommand
                                                },
                                                new MenuItem
                                                {
                                                    Name = CoreTerms.Menu_Item_AddToFavourites,
                                                    Action = commandHelper.AddToFavouritesCommand
                                                },
                                                new MenuSeparator(),
                                                new MenuItem
                                                {
                                                    Name = CoreTerms.Menu_Item_New,
                                                    MenuItems = new ObservableCollection<MenuItem>
                                                                {
                                                                    new MenuItem
                                                                    {
                                                                        Name = CoreTerms.Menu_Item_AddExistingFiles,
                                                                        Action = commandHelper.AddExistingFilesCommand
                                                                    },
                                                                    new MenuItem
                                                                    {
                                                                        Name = CoreTerms.Menu_Item_CreateFromDocumentMaster,
                                                                        Action = commandHelper.CreateDocumentFromMasterCommand
                                                                    },
                                                                    new MenuItem
                                                                    {
                                                                        Name = CoreTerms.Menu_Item_NewFolder,
                                                                        Action = commandHelper.NewFolderCommand
                                                                    }
                                                                }
                                                },
                                                new MenuSeparator(),
                                                new MenuItem
                                                {
                                                    Name = CoreTerms.Menu_Item_Copy,
                                                    Action = commandHelper.CopyCommand
                                                },
                                                new MenuItem
                                                {
                                                    Name = CoreTerms.Menu_Item_Paste,
                                                    Action = commandHelper.PasteCommand
                                                },
                                                new MenuItem
                                                {
                                                    Name = CoreTerms.Menu_Item_Rename,
                                                    Action = commandHelper.OpenRenameCommand
                                                },
                                                new MenuItem
                                                {
                                                    Name = CoreTerms.Menu_Item_Duplicate,
                                                    Action = commandHelper.DuplicateCommand
                                                },
                                                new MenuItem
                                                {
                                                    Name = CoreTerms.Menu_Item_EditFolderProperties,
                                                    Action = commandHelper.EditFolderCommand,
                                                },
                                                new MenuItem
                                                {
                                                    Name = CoreTerms.Menu_Item_MoveToTrash,
                                                    Action = commandHelper.MoveToTrashCommand
                                                },
                                                new MenuItem
                                                {
                                                    Name = CoreTerms.Menu_Item_RestoreFromTrash,
                                                    Action = commandHelper.RestoreFromTrashCommand,
                                                },
                                                new MenuSeparator(),
                                                new MenuItem
                                                {
                                                    Name = CoreTerms.Menu_Item_Download,
                                                    Action = commandHelper.DownloadFilesCommand
                                                },
                                                new MenuItem
                                                {
                                                    Name = CoreTerms.Menu_Item_VersionControl,
                                                    MenuItems = new ObservableCollection<MenuItem>
                                                    {
                                                        new MenuItem
                                                        {
                                                            Name = CoreTerms.Menu_Item_CheckOutToEditLock,
                                                            Action = commandHelper.CheckOutCommand
                                                        },
                                                        new MenuItem
                                                        {
                                                            Name = CoreTerms.Menu_Item_UndoLockDiscardChanges,
                                                            Action = commandHelper.UndoCheckOutCommand
                                                        },
                                                        new MenuItem
                                                        {
                                                            Name = CoreTerms.Menu_Item_CheckInToConfirmChanges,
                                                            Action = commandHelper.CheckInCommand
                                                        }
                                                    }
                                                },
                                                new MenuSeparator(),
                                                new MenuItem
                                                {
                                                    Name = CoreTerms.Menu_Item_Subscribe,
                                                    Action = commandHelper.SubscribeCommand
                                                },
                                                new MenuSeparator(),
                                                new MenuItem
                                                {
                                                    Name = CoreTerms.Menu_Item_Permissions,
                                                    Action = commandHelper.PermissionsCommand
                                                }
                                            });


            if (context.AllowedFeatures.HasFlag(Features.Shares))
            {
                fileMenuItem.Insert(4, createShare);
                fileFolderMenuItem.Insert(5, createShare);
            }
            
            ContextMenuItems = fileMenuItem;
        }

        /// <summary>
        /// Returns the version service's stream unchanged; this class keeps no reference to it.
        /// </summary>
        public async Task<Stream> LoadFile(ObjectDescriptor fileToAdd)
        {
            return await versionService.DownloadFileAsStream(fileToAdd);
        }

        /// <summary>
        /// Lists a folder's files through the folder service without touching FlatItems or the
        /// child cache.
        /// </summary>
        public async Task<List<ObjectDescriptor>> LoadFolderChildren(ListViewItemElement folder)
        {
            return await folderService.ListAllFolderFiles(folder).ConfigureAwait(false);
        }

        /// <summary>
        /// Passes null for CommandHelper's third argument, so only the names, the destination and
        /// the optional in-memory contents are supplied.
        /// </summary>
        public async Task AddFiles(List<string> filesToAdd, ObjectDescriptor destination, List<MemoryStream> fileContents = null)
        {
            await commandHelper.AddFiles(filesToAdd, destination, null, fileContents).ConfigureAwait(false);
        }

        /// <summary>
        /// Deep-copies the dragged items after CommandHelper has prepared name clashes. A copy into
        /// the current folder then reloads the whole list, and a copy into a visible subfolder
        /// drops that folder's cached children, expands it and loads them again. A copy anywhere
        /// else changes nothing on screen. Progress and spinner are reset even when the copy
        /// throws.
        /// </summary>
        private async Task CopyAll(TreeDragDropMoveData moveDestination)
        {
            var progress = progressHelper.StartProgress();
            try
            {
                SpinnerModel.IsBusy = true;
                var existingObjects = await commandHelper.PrepareDocumentsForMoveOrCopy(moveDestination, CopyAction.Move, progress).ConfigureAwait(false);

                // Collects the source paths of items whose name already exists at the destination.
                // A document matches when its path is the destination path text followed directly
                // by the name; a folder matches with a trailing slash added. Example: if the
                // destination prints as /Docs/, an item named a.txt matches an existing document
                // /Docs/a.txt.
                var nameAllowList = moveDestination.Items.Where(i => existingObjects.Any(eo => eo.Type == ObjectType.Document && eo.Path.ToString() == $"{moveDestination.Destination.Path}{i.Name}" 
                                                                                                 || eo.Type == ObjectType.Folder && eo.Path.ToString() == $"{moveDestination.Destination.Path}{i.Name}/"))
                                                                .Select(i =>  i.Path.ToString()).ToList();
                await folderService.DeepCopy(moveDestination.Items.Select(i => (NamedObjectDescriptor)i).ToList(), nameAllowList, moveDestination.Destination, progress).ConfigureAwait(false);
                if (moveDestination.Destination.Path == RootPath.Path)
                {
                    await RefreshFull().ConfigureAwait(false);
                }
                else
                {
                    var destinationFolder = FlatItems.FirstOrDefault(f => f.Path == moveDestination.Destination.Path);
                    if (destinationFolder != null)
                    {
                        if (cacheItems.ContainsKey(destinationFolder))
                        {
                            cacheItems.Remove(destinationFolder);
                        }
                        destinationFolder.IsExpanded = true;
                        await LoadChildren(destinationFolder, FlatItems).ConfigureAwait(false);
                    }
                }
            }
            finally
            {
                progress.Complete();
                SpinnerModel.IsBusy = false;
            }
        }

        /// <summary>
        /// Copies the latest versions of the dragged items only after CommandHelper's existence
        /// check over the target paths returns false; a true result skips both the copy and the
        /// refresh. The progress total is set to the number of items checked.
        /// </summary>
        private async Task Copy(TreeDragDropMoveData moveDestination)
        {
            var progress = progressHelper.StartProgress();
            try
            {
                SpinnerModel.IsBusy = true;
                // Each target path is the destination path plus the item's name, carrying the
                // destination's read-only flag.
                var checkingObjects = moveDestination.Items.Select(@file => new ObjectDescriptor
                {
                    Path = new DavPath(moveDestination.Destination.Path + @file.Name), IsReadOnly = moveDestination.Destination.IsReadOnly
                }).ToList();
                
                progress.UpdateTotal(checkingObjects.Count, CoreTerms.Common_Progress_CopyItems);
                if (!await commandHelper.CheckExistingObjects(checkingObjects, progress).ConfigureAwait(false))
                {
                    await folderService.CopyLatestVersion(moveDestination.Items.Select(i => (NamedObjectDescriptor)i).ToList(),moveDestination.Destination).ConfigureAwait(false);
                    if (moveDestination.Destination.Path == RootPath.Path)
                    {
                        await RefreshFull().ConfigureAwait(false);
                    }
                    else
                    {
                        var destinationFolder = FlatItems.FirstOrDefault(f => f.Path == moveDestination.Destination.Path);
                        if (destinationFolder != null)
                        {
                            if (cacheItems.ContainsKey(destinationFolder))
                            {
                                cacheItems.Remove(destinationFolder);
                            }
                            destinationFolder.IsExpanded = true;
                            await LoadChildren(destinationFolder, FlatItems).ConfigureAwait(false);
                        }
                    }
                }
            }
            finally
            {
                progress.Complete();
                SpinnerModel.IsBusy = false;
            }
        }

        /// <summary>
        /// Moves the dragged items, then updates every place that may show them: the left bar is
        /// refreshed, CommandHelper retargets open tabs using the moved objects, and the selection
        /// is cleared.
        /// </summary>
        private async Task Move(TreeDragDropMoveData moveDestination)
        {
            var progress = progressHelper.StartProgress();
            try
            {
                SpinnerModel.IsBusy = true;
                var existingObjects = await commandHelper.PrepareDocumentsForMoveOrCopy(moveDestination, CopyAction.Move, progress).ConfigureAwait(false);
                var nameAllowList = moveDestination.Items.Where(i => existingObjects.Any(eo => eo.Type == ObjectType.Document && eo.Path.ToString() == $"{moveDestination.Destination.Path}{i.Name}" 
                                                                                            || eo.Type == ObjectType.Folder && eo.Path.ToString() == $"{moveDestination.Destination.Path}{i.Name}/"))
                                                           .Select(i =>  i.Path.ToString()).ToList();
                var refreshRoot = false;
                var movedObjects = await folderService.Move(moveDestination.Items.Select(i => (NamedObjectDescriptor)i).ToList(), nameAllowList, moveDestination.Destination, progress).ConfigureAwait(false);
                progress.Complete();

                messageHub.Publish(new RefreshRequested {RefreshTarget = RefreshPanels.LeftBarPanel});
                commandHelper.ChangeOpenedTabFolders(movedObjects);


                SelectedItems.Clear();

                // Dragged from this tab: items directly in the current folder trigger a full
                // reload, while items inside expanded subfolders are removed from their parent's
                // child list and from the rows. Dragged from another tab: that tab is asked to
                // drop its selected rows. Without a source tab nothing is removed here.
                if (moveDestination.SourceTabId == TabId)
                {
                    foreach (var itemElement in moveDestination.Items)
                    {
                        if (itemElement.Parent.Path == RootPath.Path)
                        {
                            refreshRoot = true;
                        }
                        else
                        {
                            var parent = FlatItems.FirstOrDefault(p => p.Path == itemElement.Parent.Path);
                            if (parent != null && parent.HasChildren)
                            {
                                var removedChild = parent.Children.FirstOrDefault(ch => ch.Path == itemElement.Path);
                                if (removedChild != null)
                                {
                                    parent.Children.Remove(removedChild);
                                }
                            }
                            FlatItems.Remove(itemElement);
                        }                       
                    }
                }
                else if (moveDestination.SourceTabId != null)
                {
                    messageHub.Publish(new TabChangeRequest { TabId = (Guid)moveDestination.SourceTabId, Action = TabAction.RemoveSelected });
                }

                // The destination is refreshed as in CopyAll, with a full reload also when any
                // moved item came from the current folder.
                if (moveDestination.Destination.Path == RootPath.Path || refreshRoot)
                {
                    await RefreshFull().ConfigureAwait(false);
                }
                else
                {
                    var destinationFolder = FlatItems.FirstOrDefault(f => f.Path == moveDestination.Destination.Path);
                    if (destinationFolder != null)
                    {
                        if (cacheItems.ContainsKey(destinationFolder))
                        {
                            cacheItems.Remove(destinationFolder);
                        }
                        destinationFolder.IsExpanded = true; 
                        await LoadChildren(destinationFolder, FlatItems).ConfigureAwait(false);
                    }
                }

            }
            finally
            {
                SpinnerModel.IsBusy = false;
                progress.Complete();
            }
        }

        /// <summary>
        /// Resets the backing field without notifying, then sets the property, so a notification
        /// carrying true is raised even when focus had already been requested.
        /// </summary>
        public void Focus()
        {
            focusGrid = false;
            FocusGrid = true;
        }

        /// <summary>
        /// Updates only the given objects. Each is looked up among the visible rows or, failing
        /// that, in its parent's cached children, and a matching server result is copied onto it.
        /// When the parent's cache exists but lacks an object the server returned, that cache is
        /// dropped and, if the parent is expanded, its children are loaded again.
        /// </summary>
        private async Task Refresh(List<ObjectDescriptor> changedObjects)
        {
            ViewEmptyMessage = false;
            SpinnerModel.IsBusy = true;
            IsLoading = true;

            // The server refresh runs inside the try, so a failure here still clears the spinner
            // and loading state.
            try
            {
                var refreshedObjects = await folderService.Refresh(new RefreshOptions { Columns = CurrentColumns, Objects = changedObjects}).ConfigureAwait(false);
                var removedObjectsForRefresh = new List<ListViewItemElement>();
                foreach (var item in changedObjects)
                {
                    var oldObject = FlatItems.FirstOrDefault(i => i.Path == item.Path);
                    var refreshedObject = refreshedObjects.FirstOrDefault(i => i.Path == item.Path);

                    if (oldObject == null)
                    {
                        var oldParent = FlatItems.FirstOrDefault(i => i.Path == item.Parent.Path);
                        if (oldParent != null && cacheItems.ContainsKey(oldParent))
                        {
                            oldObject = cacheItems[oldParent].FirstOrDefault(i => i.Path == item.Path);
                            if (oldObject == null && refreshedObject != null)
                            {
                                removedObjectsForRefresh.Add(oldParent);
                            }
                        }
                    }

                    if (oldObject != null && refreshedObject != null)
                    {
                        RefreshItem(oldObject, refreshedObject);
                    }
                }

                foreach (var itemToRemove in removedObjectsForRefresh)
                {
                    cacheItems.Remove(itemToRemove);
                    if (itemToRemove.IsExpanded)
                    {
                        await LoadChildren(itemToRemove, FlatItems).ConfigureAwait(false);
                    }
                }
            }
            finally
            {
                SpinnerModel.IsBusy = false;
                IsLoading = false;
                ValidateEmptyMessage();
            }
        }

        /// <summary>
        /// For a document, returns the path of its parent folder, so asking to show a document
        /// loads the folder that contains it; any other type returns its own path.
        /// </summary>
        private DavPath GetItemPath(ObjectDescriptor folder)
        {
            var itemPath = folder.Path;
            if (folder.Type == ObjectType.Document)
            {
                itemPath = folder.Parent.Path;
            }

            return itemPath;
        }

        /// <summary>
        /// Loads the folder chosen by GetItemPath and selects selection or, without one, the
        /// requested object itself. For a document the selection made by LoadModel stays; for any
        /// other type ClearSelection runs afterwards.
        /// </summary>
        private async Task ShowFolder(ObjectDescriptor folder, ObjectDescriptor selection = null)
        {
            var itemPath = GetItemPath(folder);
            await LoadModel(new ListViewItemElement { Path = itemPath, IsReadOnly = folder.IsReadOnly}, selection ?? folder).ConfigureAwait(false);
            if (folder.Type != ObjectType.Document)
            {
                ClearSelection();
            }
        }

        /// <summary>
        /// Keeps SelectedItems in step with each row's IsSelected and ignores changes made while
        /// ClearSelection runs. A single selection becomes SelectedPath and is sent to the
        /// quick-look panel; none or several point SelectedPath at the current folder. Example:
        /// selecting a second row switches SelectedPath from the first row back to the folder.
        /// </summary>
        public void SelectionChanged(ListViewItemElement selectedItem)
        {
            var sourceIsSelected = selectedItem.IsSelected;
            if (!isClearCalled)
            {
                if (selectedItem.IsSelected)
                {
                    if (!SelectedItems.Contains(selectedItem))
                    {
                        SelectedItems.Add(selectedItem);
                    }
                }
                else
                {
                    SelectedItems.Remove(selectedItem);
                }
                if (SelectedItems.Count == 1)
                {
                    // Only publish if 1, we'd want to determine common factors
                    // between multiple selections  
                    SelectedPath = new ObjectDescriptor
                                   {
                                       Path = SelectedItems[0].Path,
                                       IsReadOnly = SelectedItems[0].IsReadOnly,
                                       IsDeletable = SelectedItems[0].IsDeletable
                                   };


                    messageHub.Publish(new QuicklookUpdateRequested
                    {
                        Item = SelectedItems[0],
                        Name = SelectedItems[0].Name
                    });
                }
                else
                {
                    SelectedPath = new ObjectDescriptor { Path = new DavPath(path), IsReadOnly = IsReadOnlyFolder};
                }

                if (sourceIsSelected)
                {
                    // publish only if actual user selection changes event occured
                    messageHub.Publish(new TabChangeRequest { Action = TabAction.SelectionChanged, TabId = TabId });
                }

                if (AdvancedSearch.SearchView == null)
                {
                    messageHub.Publish(new StatusUpdated
                    {
                        StatusText = String.Format(CoreTerms.Common_ListView_Selected, SelectedItems.Count)
                    });
                }
            }
        }


        /// <summary>
        /// Toggles a folder row: collapsing removes its descendant rows, and expanding loads or
        /// reuses its children. A parameter that is not a row is ignored, though the spinner is
        /// still set and cleared.
        /// </summary>
        private async Task Expand(object param)
        {
            try
            {
                SpinnerModel.IsBusy = true;
                if (param is ListViewItemElement item)
                {
                    if (item.IsExpanded)
                    {
                        item.IsExpanded = false;
                        RemoveChildren(item);
                    }
                    else
                    {
                        item.IsExpanded = true;
                        await LoadChildren(item, FlatItems).ConfigureAwait(false);
                    }
                }
            }
            finally
            {
                SpinnerModel.IsBusy = false;
            }
        }

        /// <summary>
        /// Removes every row whose parent path is the element's path, descending first into rows
        /// that have children and emptying their Children lists. The child cache is kept, so the
        /// next expansion restores the rows without a server call.
        /// </summary>
        private void RemoveChildren(ListViewItemElement element)
        {
            foreach (var item in FlatItems.Where(item => item.Parent.Path == element.Path).ToList())
            {
                if (item.HasChildren)
                {
                    item.Children = new List<ListViewItemElement>();
                    RemoveChildren(item);
                }
                FlatItems.Remove(item);
            }
            element.Children = new List<ListViewItemElement>();
        }

        /// <summary>
        /// Sorts Children lists bottom up: a folder's deeper descendants are ordered before its own
        /// child list.
        /// </summary>
        private void SortChildren(ListViewItemElement item, ItemComparer<ListViewItemElement> comparer)
        {
            if (item.HasChildren)
            {
                foreach (var child in item.Children)
                {
                    SortChildren(child, comparer);
                }
                item.Children.Sort(comparer);
            }
        }

        /// <summary>
        /// Header click: no direction is given, so the column's stored direction is used and then
        /// flipped.
        /// </summary>
        private void Sort(object param)
        {
            Sort(param, null, FlatItems);
        }

        /// <summary>
        /// Rebuilds items in tree order. Child lists are sorted recursively, the level-0 rows are
        /// sorted, and the collection is refilled with each top row followed by its Children, depth
        /// first. A row stays only if it is reachable from a level-0 row through Children. An
        /// unknown column name sets SortingColumn to null and leaves items untouched.
        /// </summary>
        public void Sort(object param, ListSortDirection? sortDirection, ObservableCollection<ListViewItemElement> items)
        {

            var columnSort = Columns.FirstOrDefault(c => c.DisplayName == param.ToString());
            SortingColumn = columnSort;

            if (columnSort != null)
            {
                var comparer = new ItemComparer<ListViewItemElement>(columnSort.Id, sortDirection ?? columnSort.SortDirection, foldersFirstPreference);
                currentSortingColumn = new ColumnSortable(){ DisplayName = columnSort.DisplayName, SortDirection = columnSort.SortDirection};
                
                if (sortDirection == null)
                {
                    // With no explicit direction the stored direction is used and then flipped, so
                    // it always holds the next click's direction. Example: a column stored as
                    // Ascending sorts ascending on the first click and descending on the second.
                    // currentSortingColumn keeps the direction read before the flip.
                    columnSort.SortDirection = columnSort.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
                }

                var updatedItems = items.ToList();
                foreach (var item in updatedItems)
                {
                    SortChildren(item, comparer);
                }

                updatedItems = updatedItems.Where(o => o.Level == 0).ToList();
                updatedItems.Sort(comparer);

                items.Clear();
                foreach (var element in updatedItems)
                {
                    items.Add(element);
                    AddChildren(element, items);
                }
            }
            
        }

        private void AddChildren(ListViewItemElement element, ObservableCollection<ListViewItemElement> items)
        {
            if (!element.HasChildren)
            {
                return;
            }

            foreach (var child in element.Children)
            {
                items.Add(child);
                AddChildren(child, items);
            }
        }

        /// <summary>
        /// Fills element.Children from the cache or, on a miss, from a server browse, and inserts
        /// the rows after the element. The closing Sort rebuilds items from the Children tree, so
        /// when the element is reachable from a level-0 row the final order comes from the tree,
        /// and rows skipped by the insert guard near the end are still added. An element missing
        /// from items gets an empty child list.
        /// </summary>
        private async Task LoadChildren(ListViewItemElement element, ObservableCollection<ListViewItemElement> items, int? parentIndex = null)
        {
            messageHub.Publish( new CommonChangeRequest(CommonAction.DisableDisconnectButton));
            try
            {
                var childrenItems = new List<ListViewItemElement>();

                var index = parentIndex ?? items.IndexOf(element);
                if (index >= 0)
                {
                    if (cacheItems.ContainsKey(element))
                    {
                        childrenItems = cacheItems[element];
                        for (var i = 0; i < childrenItems.Count; i++)
                        {
                            var child = childrenItems[i];
                            if (index + 1 + i < items.Count)
                            {
                                items.Insert(index + 1 + i, child);
                            }
                            if (child.IsExpanded && child.HasChildren)
                            {
                                await LoadChildren(child, items, index).ConfigureAwait(false);
                            }
                        }
                    }
                    else
                    {
                        var view = await Task.Run(() => folderService.Browse(new BrowseCriteria { Path = items[index].Path, Columns = CurrentColumns}));
                        for (var i = 0; i < view.Items.Count; i++)
                        {
                            // Children get the next level and SortedIndex values that count on
                            // from the parent's; for example, the third child of a row with
                            // SortedIndex 4 gets 7.
                            var childItem = new ListViewItemElement(view.Items[i]) {Level = element.Level + 1, SortedIndex = element.SortedIndex + i + 1 };
                            if (index + 1 + i < items.Count)
                            {
                                items.Insert(index + 1 + i, childItem);
                            }
                            childrenItems.Add(childItem);
                        }
                        if (!cacheItems.ContainsKey(element))
                        {
                            cacheItems.Add(element, childrenItems);
                        }
                    }
                }

                element.Children = childrenItems;
                element.HasChildren = childrenItems.Count > 0;

                // Copies the new children onto this element's entry in its parent's cached list,
                // so expanding the parent again from the cache restores this subtree.
                var parent = items.FirstOrDefault(i => i.Path == element.Parent?.Path);
                if (parent != null)
                {
                    if (cacheItems.ContainsKey(parent))
                    {
                        var parentCachedElement = cacheItems[parent].FirstOrDefault(i => i.Path == element.Path);
                        if (parentCachedElement != null)
                        {
                            parentCachedElement.Children = element.Children;
                            parentCachedElement.HasChildren = element.HasChildren;
                        }
                    }
                }

                Sort(currentSortingColumn.DisplayName, currentSortingColumn.SortDirection, items);
            }
            finally
            {
                messageHub.Publish( new CommonChangeRequest(CommonAction.EnableDisconnectButton));
            }
        }

        /// <summary>
        /// Fetches the listing for folder without touching FlatItems. It clears the selection,
        /// updates path, the read-only flag and CurrentColumns, then runs or stubs the search or
        /// browses the folder. Null comes back when the folder has no columns or the search fails
        /// with a ServiceException. The finally block restores the loading state and disconnect
        /// button also when an exception propagates to the caller.
        /// </summary>
        private async Task<ListView> Load(ListViewItemElement folder)
        {
            ViewEmptyMessage = false;
            SpinnerModel.IsBusy = true;
            IsLoading = true;
            messageHub.Publish(new CommonChangeRequest(CommonAction.DisableDisconnectButton));
            try
            {
                ClearSelection();
                // Without a folder, the default path /Contents/ is used and the folder counts as
                // not read-only.
                path = folder != null ? folder.Path.ToString() : "/Contents/";
                IsReadOnlyFolder = folder != null ? folder.IsReadOnly : false;
                CurrentColumns = await LoadColumns().ConfigureAwait(false);
                ListView result = null;
                if (AdvancedSearch.SearchView != null)
                {
                    if (runSearch)
                    {
                        result = await Task.Run(Search);
                    }
                    else
                    {
                        // A search view opened without RunSearch shows no rows but does show the
                        // default columns.
                        result = new ListView { Columns = await folderService.DefaultColumns(), Items = new List<ListViewItem>() };
                    }
                }
                else if (CurrentColumns != null && CurrentColumns.Count > 0)
                {
                    result = await Task.Run(() => folderService.Browse(new BrowseCriteria { Path = new DavPath(path), Columns = CurrentColumns}));
                }
        
                return result;
            }
            finally
            {
                SpinnerModel.IsBusy = false;
                IsLoading = false;
                ValidateEmptyMessage();
                messageHub.Publish(new CommonChangeRequest(CommonAction.EnableDisconnectButton));
            }
        }

        /// <summary>
        /// Saves the outgoing folder's rows to history, loads the new folder, and installs a new
        /// row collection whose PropertyChangedHandler is SelectionChanged. The history save is
        /// skipped on the first load, while path is still empty, and for searches without an Id. It
        /// then sets the movement flags, sorts, applies the selection and, for the active tab,
        /// records the new location in history.
        /// </summary>
        private async Task LoadModel(ListViewItemElement folder, ObjectDescriptor selection)
        {
            if (!IsNullOrEmpty(path))
            {
                if (AdvancedSearch.SearchView == null || !IsNullOrEmpty(AdvancedSearch.SearchView.Id))
                {
                    historyHelper.UpdateCurrentItem(FlatItems, Columns);
                }
            }

            SelectedItems?.Clear();
            ListView view = null;
            // If loading fails, the error is shown, the method returns and the previous rows stay
            // on screen.
            try
            {
                view = await Load(folder).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                messageHub.Publish(new ErrorMessage { Exception = exception });
                return;
            }

            var result = new ItemsChangeObservableCollection<ListViewItemElement>
                         {
                             PropertyChangedHandler = SelectionChanged
                         };

            if (view == null)
            {
                return;
            }
            columns = new ObservableCollection<ColumnSortable>(view.Columns.Select(x => new ColumnSortable(x)));
            if (AdvancedSearch.SearchView == null && tabsService.ActiveTabId == TabId)
            {
                tabsService.ActiveTabName = view.DisplayName;
            }
            Columns = columns;

            if (view.Items.Count == 0 && AdvancedSearch.SearchView == null)
            {
                EmptyMessage = CoreTerms.Common_Message_ThisFolderIsEmpty;
                ViewEmptyMessage = true;
            }

            for (var i = 0; i < view.Items.Count; i++)
            {
                // Passes each item's 1-based position as the second constructor argument.
                result.Add(new ListViewItemElement(view.Items[i], i + 1));
            }
            lock (lockForFlatItems)
            {
                FlatItems = result;
            }


            CanMoveDown = FlatItems.Count > 0;
            CanMoveUp = FlatItems.Count > 0;
            // Moving up is allowed only outside search, for a folder whose parent is not the
            // contents folder, for an admin folder only when ShowAdmin is on, and for a tab name
            // starting with a dot only when ShowEvery is on. Example: a tab named .config with
            // ShowEvery off cannot move outside.
            CanMoveOutside = AdvancedSearch.SearchView == null && RootPath.Type == ObjectType.Folder && RootPath.Parent.Type != ObjectType.ContentsFolder && (!rootIsAdminFolder || shownFoldersPreferences.ShowAdmin) &&
                ((tabsService.ActiveTabName.StartsWith(".")) ? shownFoldersPreferences.ShowEvery : true);

            // The first sort always uses the first column ascending, which also resets
            // currentSortingColumn; the view needs at least one column for this index.
            Sort(Columns[0].DisplayName, ListSortDirection.Ascending, FlatItems);
            MarkSelected(new List<ObjectDescriptor>{selection});
            if (tabsService.ActiveTabId == TabId)
            {
                historyHelper.ChangeCurrentItem(path, folder.IsReadOnly, rootIsAdminFolder, AdvancedSearch.SearchView);
                messageHub.Publish(new TabChangeRequest
                {
                    TabId = tabsService.ActiveTabId ?? Guid.Empty,
                    Action = TabAction.NavigationHistoryChanged
                });
            }

            Focus();
            // Pulses IsNavigating, so bound views receive a true notification followed by false.
            IsNavigating = true;
            IsNavigating = false;
        }

        /// <summary>
        /// Selects the rows whose paths match the descriptors, starting from a cleared selection;
        /// null leaves everything unchanged. Because it is async void, callers continue as soon as
        /// it awaits an expansion. With fromLink set, the link-click preference runs once for each
        /// row found.
        /// </summary>
        private async void MarkSelected(List<ObjectDescriptor> selection)
        {
            if (selection == null)
            {
                return;
            }

            ClearSelection();

            if (FlatItems?.Count > 0)
            {
                foreach (var descriptor in selection)
                {

                    var foundItem = FlatItems.FirstOrDefault(s => s.Path == descriptor?.Path);
                    if (foundItem != null)
                    {
                        FlatItems[FlatItems.IndexOf(foundItem)].IsSelected = true;
                        if (fromLink)
                        {
                            HandleActionClick(ActionLinkClick);
                        }
                    }
                    else
                    {
                        // When the target is not a visible row but its collapsed parent is, the parent is
                        // expanded and the whole selection is tried again, which reveals items one
                        // level down.
                        var foundParent = FlatItems.FirstOrDefault(s => s.Path == descriptor?.Parent?.Path);
                        if (foundParent != null && !foundParent.IsExpanded)
                        {
                            await Expand(foundParent).ConfigureAwait(false);
                            MarkSelected(selection);
                        }
                    }

                    var selectedItems = FlatItems.Where(i => i.IsSelected).ToList();
                    if (selectedItems.Count > 0)
                    {
                        // For some reason grid gets out of sync with the property
                        // unless we simulate the click and do not bring focus inside the grid
                        foreach (var selectedItem in selectedItems)
                        {
                            selectedItem.IsSelected = false;
                            selectedItem.IsSelected = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the criteria's columns on first use, runs the search on the thread pool, and
        /// writes CanLoadMore and the returned result limit back into AdvancedSearch and its
        /// criteria. A ServiceException becomes an error message and a null result, which Load
        /// returns and its callers treat as nothing to show; other exceptions propagate.
        /// </summary>
        private async Task<ListView> Search()
        {
            if (AdvancedSearch.SearchView.SearchCriteria.Columns == null)
            {
                AdvancedSearch.SearchView.SearchCriteria.Columns = await LoadSearchColumns().ConfigureAwait(false);
            }
            try
            {
                var searchResultTask = Task.Run(() => searchService.Search(AdvancedSearch.SearchView.SearchCriteria));
                var searchResult = await searchResultTask.ConfigureAwait(false);
                AdvancedSearch.CanLoadMore = searchResult.CanLoadMore;
                AdvancedSearch.SearchView.SearchCriteria.ResultLimit = searchResult.ResultLimit;
                messageHub.Publish(new StatusUpdated
                {
                    StatusText = CreateStatusText(searchResult.SearchResults.Items.Count, searchResult.CanLoadMore)
                });

                if (searchResult.SearchResults.Items.Count == 0)
                {
                    EmptyMessage = CoreTerms.Common_Message_NoFilesOrFoldersFound;
                    ViewEmptyMessage = true;
                }
                else
                {
                    ViewEmptyMessage = false;
                }
                return searchResult.SearchResults;
            }
            catch(ServiceException)
            {
                EmptyMessage = CoreTerms.Common_Message_SearchError;
                ViewEmptyMessage = true;
                return null;
            }
        }

        /// <summary>
        /// Example: 0 gives the no-results text; 50 with no more results gives the exact-count
        /// text; 50 with more results, or 51 either way, gives the more-than text.
        /// </summary>
        private string CreateStatusText(long number, bool more)
        {
            if (number == 0)
            {
                return CoreTerms.Common_Message_NoResultsMatchedYourSearch;
            }
            return number <= 50 && !more
                ? String.Format(CoreTerms.Common_Message_FoundFilesAndFolders, number)
                : String.Format(CoreTerms.Common_Message_FoundMoreThanFilesAndFolders, number);
        }

        private async Task<List<ITagDescriptor>> LoadColumns()
        {
            return await folderService.Columns(new ObjectDescriptor { Path = new DavPath(path), IsReadOnly = IsReadOnlyFolder}).ConfigureAwait(false);
        }

        private async Task<List<ITagDescriptor>> LoadSearchColumns()
        {
            return await searchService.GetSearchColumns().ConfigureAwait(false);
        }

        /// <summary>
        /// Picks the file menu only for exactly one selected document and the file/folder menu for
        /// anything else, including an empty selection. The two movable entries are then adjusted
        /// on whichever menu is now shown.
        /// </summary>
        private void ProcessSelectionChanges()
        {
            var selection = tabsService.ActiveSelection;
            if (selection.Count == 1 && selection[0].Type == ObjectType.Document)
            {
                ContextMenuItems = fileMenuItem;
            }
            else
            {
                ContextMenuItems = fileFolderMenuItem;
            }

            // Removing before any insert keeps at most one copy of the delete item, which is
            // inserted at position 12 only while the tab's root folder path starts with /Trash/.
            // Inserting the enclosing item at 0 afterwards moves the delete item to 13.
            ContextMenuItems.Remove(deleteMenuItem);
            if (tabsLazyService.Value.RootFolder.Path != null && tabsLazyService.Value.RootFolder.Path.StartsWith("/Trash/"))
            {
                ContextMenuItems.Insert(12, deleteMenuItem);
            }

            ContextMenuItems.Remove(enclosingMenuItem);
            if (AdvancedSearch.SearchView != null && selection.Count == 1)
            {
                enclosingMenuItem.Name = selection[0].Type == ObjectType.Document ? CoreTerms.Menu_Item_OpenEnclosingFolder : CoreTerms.Menu_Item_OpenFolder ;
                ContextMenuItems.Insert(0, enclosingMenuItem);
            }
        }

        /// <summary>
        /// Asks for confirmation before uploading file as a new version of treeItem; the upload
        /// runs only inside ConfirmCallback. The callback passes the row's checkout flag and path
        /// together with the file and its optional in-memory contents.
        /// </summary>
        public void AppendNewVersion(ListViewItemElement treeItem, string file, MemoryStream fileContent = null)
        {
            var uploadedFileName = Path.GetFileName(file);
            dialogsService.Confirmation(new ConfirmationParameters
            {
                Title = CoreTerms.ListView_Title_AppendingToDocument,
                Text = String.Format(CoreTerms.ListView_Text_DoYouWantAppend, uploadedFileName, treeItem.Name, Environment.NewLine, uploadedFileName),
                ConfirmCallback = async () =>
                {
                    var progress = progressHelper.StartProgress();
                    await commandHelper.AppendNewDocumentVersion(new CheckoutableObject { IsCheckedOut = treeItem.IsCheckedOut, Path = treeItem.Path }, file, progress, null ,fileContent).ConfigureAwait(false);
                    progress.Complete();
                }
            });
        }

        /// <summary>
        /// Refuses with a dialog when any selected item is locked by another user. When any
        /// selected item is checked out to the current user, every selected item must have its
        /// local copy on this PC, found through the file system helper's local name; the first
        /// missing one stops with a dialog.
        /// </summary>
        private bool CanCheckoutObject()
        {
            if (SelectedItems.Any(d => d.IsCheckedOut && !d.CheckedOutToMe))
            {
                dialogsService.Open(Dialog.Information, new InformationParameters { Title = "", Text = CoreTerms.ListView_Text_CannotEditThisFileLockedAnotherUser});
                return false;
            }

            if (SelectedItems.Any(d => d.IsCheckedOut && d.CheckedOutToMe))
            {
                foreach (var objectToOpen in SelectedItems)
                {
                    if (!File.Exists(fileSystemHelper.LocalName(objectToOpen)))
                    {
                        dialogsService.Information(new InformationParameters { Text = CoreTerms.ListView_Text_DoubleClickedCannotFoundOnThisPC });
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// When at least one selected item is checked out to the current user, each selected item
        /// is checked for a local copy: the edit command runs once per item found, and an error
        /// dialog appears for each missing one. Otherwise the user is asked to confirm a checkout
        /// and is shown who holds the first selected item.
        /// </summary>
        private void OpenFile()
        {
            if (SelectedItems.Any(d => d.IsCheckedOut && d.CheckedOutToMe))
            {
                foreach (var objectToOpen in SelectedItems)
                {
                    if (File.Exists(fileSystemHelper.LocalName(objectToOpen)))
                    {
                        commandHelper.OpenEditCommand.Execute(null);
                    }
                    else
                    {
                        dialogsService.Open(Dialog.LogoInformation, new InformationParameters{ ButtonText = CoreTerms.Common_Button_Close, Title = CoreTerms.ListView_Title_ErrorOpeningFile, Text = CoreTerms.ListView_Text_FileCannotFoundThisPC});
                    }
                }
            }
            else
            {
                dialogsService.Open(Dialog.OpenFileConfirmation, new OpenFileParameters
                {
                    Action = TabAction.OpenEditDetailsRequested,
                    CheckedOutBy = SelectedItems?.FirstOrDefault()?.CheckedOutBy,
                    DoubleClickType = ActionOnFileDoubleClickType.AskDefaultCheckout
                });
            }
        }
    }
}

/*
 * Drives a dialog that lists the versions of one document and acts on the versions the user
 * selects. The constructor wires every command, subscribes to plugin load messages and starts
 * loading the version list and the preferences on background tasks without awaiting them. Load
 * fetches the versions through the history service, builds the columns and rows, sorts the rows
 * newest-first by the first column, selects the top row and records the highest version number.
 * SelectionChanged is attached to the row collection and keeps selectedItems current, which every
 * command's enable check reads. The commands download a selected version and then open, print,
 * mail, compare or re-append it, and the Special variants hand the selection to the custom footer
 * plugin instead.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Core.Models.Tags;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Pipeline.HostViews;
using BrasaRio.Pipeline.HostViews.Extensions;
using BrasaRio.Pipeline.HostViews.Models;
using BrasaRio.Pipeline.HostViews.PluginResults;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Mails;
using BrasaRio.Services.Models.Preferences;
using BrasaRio.WebDavClient.Models;
using ListViewItem = BrasaRio.Client.Core.Models.ListViewItem;
using DavPath = BrasaRio.WebDavClient.Models.DavPath;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class VersionHistoryViewModel : BaseDialogViewModel
    {
        private readonly CommandHelper commandHelper;
        private readonly IApplicationService applicationService;
        private readonly GridSelectionHelper gridSelectionHelper;
        private readonly IHistoryService historyService;
        private readonly IMailHelper mailHelper;
        private readonly IMessageHub messageHub;
        private readonly IPreferencesService preferencesService;
        private readonly ProgressHelper progressHelper;
        private readonly ITabsService tabsService;
        private readonly IVersionService versionService;
        private ListViewItem selectedItem;
        /// <summary>
        /// Load sets this to the first column to choose the initial sort; Sort then overwrites it
        /// with a copy of the clicked column's name and direction, taken before that direction
        /// flips.
        /// </summary>
        private ColumnSortable currentSortingColumn;
        /// <summary>
        /// Backing field of SortingColumn; it is null after a sort request that matched no column.
        /// </summary>
        private ColumnSortable sortingColumn;
        private string title;
        private ObservableCollection<ColumnSortable> columns;
        private ItemsChangeObservableCollection<ListViewItemElement> items;
        private bool showDetails;
        private bool upEnabled;
        private bool downEnabled;
        /// <summary>
        /// The selection set that every enable check and command body reads. SelectionChanged fills
        /// and empties it and LoadVersions clears it. Entries keep the order of selection, so
        /// selectedItems[0] is the earliest one still selected.
        /// </summary>
        private readonly ObservableCollection<ListViewItemElement> selectedItems;
        /// <summary>
        /// The last row passed to SelectionChanged, deselected rows included. It is compared by
        /// path so details are not requested again for the same version.
        /// </summary>
        private ListViewItemElement currentSelection;
        /// <summary>
        /// May be null. The PluginsLoaded subscription replaces or clears this field and
        /// customFooterPlugin, and the enable checks read them each time they run.
        /// </summary>
        private ICompareExtension? compareExtension;
        private IPluginHostView? customFooterPlugin;
        /// <summary>
        /// Null until LoadPreferences finishes; MailAsAttachment then sends with a null sender.
        /// </summary>
        private Preferences? preferences;

        public VersionHistoryViewModel(IHistoryService historyService, ITabsService tabsService,
            VersionHistoryParameters parameters, ICommandProvider commandProvider,
            DetailsPanelViewModel detailsPanel, IMessageHub messageHub, GridSelectionHelper gridSelectionHelper,
            IDialogsService dialogsService, CommandHelper commandHelper, IVersionService versionService,
            IApplicationService applicationService, ProgressHelper progressHelper,
            IPluginManager pluginManager, IPrintHelper printHelper, IMailHelper mailHelper,
            IPreferencesService preferencesService, SpinnerViewModel printSpinnerModel,
            SpinnerViewModel downloadSpinnerModel, SpinnerViewModel attachSpinnerModel) : base(commandProvider)
        {
            this.historyService = historyService;
            this.messageHub = messageHub;
            this.gridSelectionHelper = gridSelectionHelper;
            this.commandHelper = commandHelper;
            this.versionService = versionService;
            this.applicationService = applicationService;
            this.tabsService = tabsService;
            this.progressHelper = progressHelper;
            this.mailHelper = mailHelper;
            this.preferencesService = preferencesService;
            // Resolved once here and again on every PluginsLoaded message, so the dialog follows
            // plugins that load or unload while it is open.
            customFooterPlugin = pluginManager.FindPlugin(Pipeline.HostViews.PluginType.CustomFooter);
            compareExtension = pluginManager.FindPluginExtension<ICompareExtension>();

            DetailsPanel = detailsPanel;
            PrintSpinnerModel = printSpinnerModel;
            DownloadSpinnerModel = downloadSpinnerModel;
            AttachSpinnerModel = attachSpinnerModel;

            selectedItems = new ObservableCollection<ListViewItemElement>();

            Title = $"Versions - {parameters.DocumentName}";
            IsCheckedOut = parameters.IsCheckedOut;
            IsCheckedOutToMe = parameters.IsCheckedOutToMe;
            // Captured once from the active tab. LoadVersions and SetVersionToLatest both build
            // their DavPath from this string.
            SelectedObjectPath = tabsService.SelectedPath?.Path.ToString();
            
            // Neither task is awaited, so the constructor returns while Items, Columns and
            // preferences are still unset, and an exception from either task is not seen here.
            Task.Run(LoadVersions);
            Task.Run(LoadPreferences);

            // Goes through the ShowDetails setter, which also updates DetailsPanel and may request
            // details.
            ToggleDetails = commandProvider.CreateRelayCommand(_ => ShowDetails = !ShowDetails);
            DataGridDoubleClick = commandProvider.CreateRelayCommand(_ => ShowDetails = true);
            // The parameter must be a boxed Movement; Move ignores any value other than Up and
            // Down.
            SelectFolder = commandProvider.CreateRelayCommand(o => Move((Movement) o));
            Done = commandProvider.CreateRelayCommand(o => dialogsService.CloseDialog(this));
            // Enabled for any non-empty selection, while Download needs exactly one. Both download
            // only selectedItems[0], with metadata removed.
            OpenToView = commandProvider.CreateRelayCommand(_ => selectedItems.Any(), async o => await DownloadVersionAndOpenFile());
            // Downloads with metadata kept and prints only when a file path came back.
            Print = commandProvider.CreateRelayCommand(_ => selectedItems.Count == 1, async o =>
            {
                string? filePath = await DownloadVersion();
                if (!string.IsNullOrEmpty(filePath))
                    printHelper.Print(filePath);
            });
            // The plugin runs on the thread pool while the print spinner is shown. A result that
            // is not a FilePluginResult becomes null, and then nothing is printed.
            PrintSpecial = commandProvider.CreateRelayCommand(_ => CanRunCustomFooter(), async o =>
            {
                PrintSpinnerModel.IsBusy = true;
                var result = await Task.Run(() => customFooterPlugin?.Run(CreatePluginArguments()) as FilePluginResult);
                if (result is not null && result.Success && !string.IsNullOrEmpty(result.FilePath))
                    printHelper.Print(result.FilePath);

                PrintSpinnerModel.IsBusy = false;
            });
            Download = commandProvider.CreateRelayCommand(_ => selectedItems.Count == 1, async o => await DownloadVersionAndOpenFile());
            // Same plugin run as PrintSpecial, but the produced file is opened with its associated
            // application.
            DownloadSpecial = commandProvider.CreateRelayCommand(_ => CanRunCustomFooter(), async o =>
            {
                DownloadSpinnerModel.IsBusy = true;
                var result = await Task.Run(() => customFooterPlugin?.Run(CreatePluginArguments()) as FilePluginResult);
                if (result is not null && result.Success && !string.IsNullOrEmpty(result.FilePath)) 
                    applicationService.OpenFileWith(result.FilePath);

                DownloadSpinnerModel.IsBusy = false;
            });
            // Downloads with metadata kept, then hands the file to the mail helper as an
            // attachment.
            Attach = commandProvider.CreateRelayCommand(_ => selectedItems.Count == 1, async o =>
            {
                string? filePath = await DownloadVersion();
                if (!string.IsNullOrEmpty(filePath))
                    MailAsAttachment(filePath);
            });
            AttachSpecial = commandProvider.CreateRelayCommand(_ => CanRunCustomFooter(), async o =>
            {
                AttachSpinnerModel.IsBusy = true;
                var result = await Task.Run(() => customFooterPlugin?.Run(CreatePluginArguments()) as FilePluginResult);
                if (result is not null && result.Success && !string.IsNullOrEmpty(result.FilePath))
                    MailAsAttachment(result.FilePath);

                AttachSpinnerModel.IsBusy = false;
            });
            // The enable check requires the document not to be checked out and an older version to
            // be selected.
            SetToLatest = commandProvider.CreateRelayCommand(_ => CanSetToLatest(), async o => await SetVersionToLatest());
            Compare = commandProvider.CreateRelayCommand(_ => CanCompare(), async o => await CompareVersions());
            // No direction is passed, so each click toggles the clicked column's stored direction.
            SortCommand = commandProvider.CreateRelayCommand(Sort);
            // Opens Quick Look on the earliest selected row; the enable check guarantees exactly
            // one.
            QuickLook = commandProvider.CreateRelayCommand(_ => selectedItems.Count == 1, _ =>
            {
                dialogsService.Open<QuickLookParameters>(Dialog.QuickLook,
                    new QuickLookParameters {Item = selectedItems[0], ItemName = selectedItems[0].Name, Show = true});
            });

            // A loaded message looks both plugins up again and an unloaded one clears them.
            // Commands pick up the change the next time their enable checks run.
            messageHub.Messages<PluginsLoaded>()
                .Subscribe(x =>
                {
                    if (x.IsLoaded)
                    {
                        customFooterPlugin = pluginManager.FindPlugin(Pipeline.HostViews.PluginType.CustomFooter);
                        compareExtension = pluginManager.FindPluginExtension<ICompareExtension>();
                    }
                    else
                    {
                        customFooterPlugin = null;
                        compareExtension = null;
                    }
                });
        }

        private async Task LoadPreferences() => preferences = await preferencesService.Load();

        /// <summary>
        /// Needs exactly two selected rows and a compare extension that accepts both paths, given
        /// in selection order.
        /// </summary>
        private bool CanCompare() => compareExtension is not null && selectedItems.Count == 2 &&
                                     compareExtension.CanCompare(selectedItems[0].Path.ToString(), selectedItems[1].Path.ToString());

        /// <summary>
        /// The count check runs first, so CreatePluginArguments never returns null to CanRun here.
        /// </summary>
        private bool CanRunCustomFooter() => selectedItems.Count == 1 && customFooterPlugin is not null && customFooterPlugin.CanRun(CreatePluginArguments());

        /// <summary>
        /// With LatestVersion 5, selecting version 3 enables the command and selecting version 5
        /// does not. A checked-out document never enables it.
        /// </summary>
        private bool CanSetToLatest() => !IsCheckedOut && selectedItems.Count == 1 && selectedItems[0].VersionNumber < LatestVersion;

        /// <summary>
        /// Builds the single argument the custom footer plugin takes: one file descriptor for the
        /// selected version. It returns null unless exactly one row is selected.
        /// </summary>
        private object[]? CreatePluginArguments()
        {
            if (selectedItems.Count != 1)
                return null;

            return new object[] { new ItemDescriptor { Path = selectedItems[0].Path.ToString(), IsFolder = false } };
        }

        /// <summary>
        /// Up moves the selection by -1 row and Down by +1 row, within selectedItems and Items.
        /// </summary>
        private void Move(Movement movement)
        {
            switch (movement)
            {
                case Movement.Up:
                    gridSelectionHelper.Navigate(-1, selectedItems, Items);
                    break;
                case Movement.Down:
                    gridSelectionHelper.Navigate(1, selectedItems, Items);
                    break;
            }
        }

        /// <summary>
        /// Called through the row collection's PropertyChangedHandler when a row's selection
        /// changes. The up and down flags are recomputed only when a row is added; removing one
        /// leaves them unchanged. With 5 rows, a result of 4 from GetSelectedIndex(true, ...) turns
        /// DownEnabled off.
        /// </summary>
        public void SelectionChanged(ListViewItemElement item)
        {
            if (item.IsSelected)
            {
                selectedItems.Add(item);
                if (selectedItems.Count == 1)
                {
                    DownEnabled = gridSelectionHelper.GetSelectedIndex(true, selectedItems, Items) < Items.Count - 1;
                    UpEnabled = gridSelectionHelper.GetSelectedIndex(false, selectedItems, Items) > 0;
                }
                else
                {
                    DownEnabled = gridSelectionHelper.GetSelectedIndex(true, selectedItems, Items) < Items.Count - 1;
                    UpEnabled = gridSelectionHelper.GetSelectedIndex(false, selectedItems, Items) > 0;
                }
            }
            else
            {
                selectedItems.Remove(item);
            }

            // Details are requested only when the path differs from the previous row. The Quick
            // Look update below is published every time.
            if (item.Path != currentSelection.Path)
            {
                messageHub.Publish(new VersionDetailsRequested
                {
                    SelectedVersion = new ObjectDescriptor {Path = item.Path},
                    Panel = DetailsPanel
                });
            }

            messageHub.Publish(new QuicklookUpdateRequested {Item = item, Name = item.Name});

            currentSelection = item;
        }

        /// <summary>
        /// Entry point for SortCommand. A null direction selects the toggling behaviour described
        /// on the overload below.
        /// </summary>
        private void Sort(object param) => Sort(param, null, Items);

        /// <summary>
        /// Reorders versionItems in place: it copies, sorts, then clears and re-adds, so bound
        /// views keep the same collection instance. A null sortDirection means a user click. In
        /// that case the column's stored direction is used for this sort and then flipped for the
        /// next click. For example, Ascending sorts ascending now and becomes Descending, which
        /// sorts descending next and becomes Ascending again. A given direction sorts with that value and
        /// leaves the stored one unchanged.
        /// </summary>
        public void Sort(object param, ListSortDirection? sortDirection,
            ObservableCollection<ListViewItemElement> versionItems)
        {
            // Columns are matched by display name against param.ToString(). When nothing matches,
            // SortingColumn becomes null and the rows keep their order.
            var column = Columns.FirstOrDefault(c => c.DisplayName == param.ToString());
            SortingColumn = column;
            if (column == null) return;

            var comparer = new ItemComparer<ListViewItemElement>(column.Id,
                sortDirection ?? column.SortDirection, false);

            // Taken before the toggle below, so it holds the direction that this sort uses
            // whenever no explicit direction was given.
            currentSortingColumn = new ColumnSortable
                {DisplayName = column.DisplayName, SortDirection = column.SortDirection};

            // This alternates between Ascending and
            // Descending.
            if (sortDirection == null)
                column.SortDirection = column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;

            var newItems = versionItems.ToList();
            newItems.Sort(comparer);
            versionItems.Clear();
            foreach (var listViewItemElement in newItems) versionItems.Add(listViewItemElement);
        }

        /// <summary>
        /// Copies the criteria with a fresh Columns list, so the history service never gets the
        /// caller's list, which comes from tabsService.CurrentColumns.
        /// </summary>
        private async Task Load(BrowseCriteria parameters)
        {
            var criteria = new BrowseCriteria
                {Path = parameters.Path, Columns = new List<ITagDescriptor>()};

            parameters.Columns.ForEach(criteria.Columns.Add);

            var versionsView = await historyService.List(criteria);

            // Replaced wholesale, so every column's stored sort direction starts over after each
            // reload.
            Columns = new ObservableCollection<ColumnSortable>(versionsView.Columns.Select(x => new ColumnSortable(x)));

            var temp = new ItemsChangeObservableCollection<ListViewItemElement>();

            // Load needs the history view to return at least one column; indexing an empty Columns
            // throws ArgumentOutOfRangeException.
            currentSortingColumn = Columns[0];

            foreach (var item in versionsView.Items)
                temp.Add(new ListViewItemElement(item));

            // The collection whose PropertyChangedHandler routes row changes to SelectionChanged.
            // Each row from temp is wrapped in a new element before it goes in.
            var source = new ItemsChangeObservableCollection<ListViewItemElement>
            {
                PropertyChangedHandler = SelectionChanged
            };

            foreach (var item in temp)
                source.Add(new ListViewItemElement(item));

            // The first load is sorted descending by the first column. An explicit direction
            // leaves the column's stored direction as it is, so the first click then uses that
            // stored direction.
            Sort(currentSortingColumn.DisplayName, ListSortDirection.Descending, source);

            // Assigned only after sorting, so the view receives the already ordered collection in
            // a single change notification.
            Items = source;

            if (Items.Count > 0)
            {
                // Sets the baseline that SelectionChanged compares against, then selects the top
                // row, which is the newest after the descending sort.
                currentSelection = Items[0];
                SelectedItem = Items[0];
            }

            // The highest version number among the rows; CanSetToLatest compares the selected
            // version against it.
            LatestVersion = Items.Max(i => i.VersionNumber);
        }

        /// <summary>
        /// Downloads only selectedItems[0], although the progress total is set to the selection
        /// count. It returns null when nothing is selected, and also returns whatever
        /// DownloadVersion yields.
        /// </summary>
        private async Task<string?> DownloadVersion(bool removeMetadata = false)
        {
            string? result = null;
            if (selectedItems.Any())
            {
                var progress = progressHelper.StartProgress();
                progress.UpdateTotal(selectedItems.Count, CoreTerms.VersionHistory_Text_DownloadVersion, false);
                result = await versionService.DownloadVersion(selectedItems[0], progress, removeMetadata, true);
                progress.Complete();
            }

            return result;
        }

        /// <summary>
        /// On success it opens the file and adds the active tab's document to the recent documents,
        /// not the version file.
        /// </summary>
        private async Task DownloadVersionAndOpenFile()
        {
            string? filePath = await DownloadVersion(true);
            if (!string.IsNullOrEmpty(filePath))
            {
                applicationService.OpenFileWith(filePath);
                messageHub.Publish(new AddRecentDocumentsRequest {DocumentsToAdd = new List<ObjectDescriptor> {tabsService.SelectedPath}});
            }
        }

        /// <summary>
        /// Builds a mail with just a sender taken from preferences and the one attachment, and
        /// leaves the rest to the mail helper.
        /// </summary>
        private void MailAsAttachment(string filePath)
        {
            var mail = new Mail { From = preferences?.From, Attachments = new List<string> { filePath } };
            mailHelper.SendMail(mail);
        }

        /// <summary>
        /// Downloads both versions one after the other on a shared progress, and the finally block
        /// completes the progress even if a download throws. The compare itself runs after the try,
        /// so it is reached only when both downloads succeed.
        /// </summary>
        private async Task CompareVersions()
        {
            if (selectedItems.Count == 2)
            {
                var progress = progressHelper.StartProgress();
                progress.UpdateTotal(selectedItems.Count, CoreTerms.VersionHistory_Text_LoadingVersion, false);
                string firstLocalPath;
                string secondLocalPath;
                try
                {
                    firstLocalPath = await versionService.DownloadVersion(selectedItems[0], progress, false, true);
                    secondLocalPath = await versionService.DownloadVersion(selectedItems[1], progress, false, true);
                }
                finally
                {
                    progress.Complete();
                }

                compareExtension?.Compare(firstLocalPath, secondLocalPath);
            }
        }

        /// <summary>
        /// Appends the selected old version as a new version of the document, reloads the list so
        /// it appears as the latest, and refreshes the recent documents list. The finally block
        /// clears both checked-out flags whether the append succeeded or not.
        /// </summary>
        private async Task SetVersionToLatest()
        {
            if (selectedItems.Any())
            {
                var progress = progressHelper.StartProgress();
                progress.UpdateTotal(selectedItems.Count, CoreTerms.VersionHistory_Text_SetVersion, false);
                try
                {
                    var filePath = await versionService.DownloadVersion(selectedItems[0], progress, false, true);
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        // The target is the document at SelectedObjectPath, not the version row;
                        // the downloaded file becomes its new content.
                        await commandHelper.AppendNewDocumentVersion(new ObjectDescriptor
                        {
                            Path = new DavPath(SelectedObjectPath)
                        }, filePath, progress);
                        await LoadVersions();
                        ReloadRecentDocuments();
                    }
                }
                finally
                {
                    progress.Complete();
                    IsCheckedOut = false;
                    IsCheckedOutToMe = false;
                }
            }
        }

        /// <summary>
        /// Clears the selection first, so enable checks see an empty set while reloading. The rows
        /// are loaded with the active tab's current columns.
        /// </summary>
        private async Task LoadVersions()
        {
            selectedItems?.Clear();
            await Load(new BrowseCriteria
            {
                Path = new DavPath(SelectedObjectPath),
                Columns = tabsService.CurrentColumns
            });
        }

        /// <summary>
        /// Asks the left bar to refresh its recent documents collection.
        /// </summary>
        private void ReloadRecentDocuments() => messageHub.Publish(new LeftBarUpdateRequest {Collection = LeftBarCollection.RecentDocuments});
        
        #region Public Properties

        public ListViewItem SelectedItem
        {
            get => selectedItem;
            set
            {
                selectedItem = value;
                OnNotifyPropertyChanged();
            }
        }

        public ColumnSortable SortingColumn
        {
            get => sortingColumn;
            set
            {
                sortingColumn = value;
                OnNotifyPropertyChanged();
            }
        }

        public string Title
        {
            get => title;
            set
            {
                title = value;
                OnNotifyPropertyChanged();
            }
        }

        public ObservableCollection<ColumnSortable> Columns
        {
            get => columns;
            set
            {
                columns = value;
                OnNotifyPropertyChanged();
            }
        }

        public ItemsChangeObservableCollection<ListViewItemElement> Items
        {
            get => items;
            set
            {
                items = value;
                OnNotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Mirrors the value into DetailsPanel and requests details only when showing with exactly
        /// one row selected. Hiding sends no request.
        /// </summary>
        public bool ShowDetails
        {
            get => showDetails;
            set
            {
                showDetails = value;
                DetailsPanel.ShowDetails = value;

                if (value && selectedItems.Count == 1)
                {
                    messageHub.Publish(new VersionDetailsRequested
                    {
                        SelectedVersion = new ObjectDescriptor {Path = selectedItems[0].Path},
                        Panel = DetailsPanel
                    });
                }

                OnNotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Set by SelectionChanged when a row is added to the selection.
        /// </summary>
        public bool UpEnabled
        {
            get => upEnabled;
            set
            {
                upEnabled = value;
                OnNotifyPropertyChanged();
            }
        }

        public bool DownEnabled
        {
            get => downEnabled;
            set
            {
                downEnabled = value;
                OnNotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Comes from the dialog parameters and gates CanSetToLatest; SetVersionToLatest resets it
        /// to false.
        /// </summary>
        private bool IsCheckedOut { get; set; }

        private bool IsCheckedOutToMe { get; set; }

        /// <summary>
        /// Recomputed on every Load; it stays 0 until the first load finishes.
        /// </summary>
        private int LatestVersion { get; set; }

        /// <summary>
        /// Null when the active tab had no selected path at construction.
        /// </summary>
        private string? SelectedObjectPath { get; }

        #endregion

        #region Commands

        public ICommand DataGridDoubleClick { get; }

        public ICommand SortCommand { get; }

        public ICommand ToggleDetails { get; }

        public ICommand SelectFolder { get; }

        public ICommand Done { get; }

        public ICommand OpenToView { get; }

        public ICommand QuickLook { get; }

        public ICommand SetToLatest { get; }

        public ICommand Compare { get; }

        public ICommand Print { get; }

        public ICommand PrintSpecial { get; }

        public ICommand Download { get; }

        public ICommand DownloadSpecial { get; }

        public ICommand Attach { get; }

        public ICommand AttachSpecial { get; }

        #endregion

        #region View Models

        /// <summary>
        /// Passed as the target panel in every VersionDetailsRequested message this view model
        /// publishes.
        /// </summary>
        public DetailsPanelViewModel DetailsPanel { get; }

        /// <summary>
        /// Each of the three spinners is switched on and off only by its matching Special command.
        /// </summary>
        public SpinnerViewModel PrintSpinnerModel { get; }

        public SpinnerViewModel DownloadSpinnerModel { get; }

        public SpinnerViewModel AttachSpinnerModel { get; }

        #endregion
    }
}

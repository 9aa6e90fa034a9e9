/*
 * Drives a tab's bottom bar by listening on the message hub for selection, folder-display and
 * details-open messages that carry this tab's TabId. It rebuilds the breadcrumb collections from
 * the folder's parent chain and refreshes the navigation button flags from ITabsService. Its
 * commands work the other way, publishing NavigateFolderRequested, ShowFolderRequested and
 * TabChangeRequest messages tagged with TabId so that other tab components can react. The
 * breadcrumb state lives only in the five observable collections, which are cleared and refilled
 * on each refresh, so bindings see a full rebuild rather than small edits.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using BrasaRio.WebDavClient.Models;
using ListViewItem = BrasaRio.Client.Core.Models.ListViewItem;

namespace BrasaRio.Client.Core.Concrete.Components.Tab
{
    public class BottomBarViewModel : BaseTabViewModel
    {
        private readonly IMessageHub messageHub;
        private bool detailsOpened;
        private bool showFullBreadcrumb;
        private bool outsideEnabled;
        private bool upEnabled;
        private bool downEnabled;
        private bool enterEnabled;
        private readonly ITabsService tabsService;
        public ICommand ToggleDetails { get; }
        public ICommand SelectFolder { get; }

        /// <summary>
        /// Each setter below raises change notification on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public bool DetailsOpened
        {
            get => detailsOpened;
            set
            {
                detailsOpened = value;
                OnNotifyPropertyChanged("DetailsOpened");
            }
        }

        public bool ShowFullBreadcrumb
        {
            get => showFullBreadcrumb;
            set
            {
                showFullBreadcrumb = value;
                OnNotifyPropertyChanged("ShowFullBreadcrumb");
            }
        }
        public bool OutsideEnabled
        {
            get => outsideEnabled;
            set
            {
                outsideEnabled = value;
                OnNotifyPropertyChanged("OutsideEnabled");
            }
        }
        public bool UpEnabled
        {
            get => upEnabled;
            set
            {
                upEnabled = value;
                OnNotifyPropertyChanged("UpEnabled");
            }
        }
        public bool DownEnabled
        {
            get => downEnabled;
            set
            {
                downEnabled = value;
                OnNotifyPropertyChanged("DownEnabled");
            }
        }
        public bool EnterEnabled
        {
            get => enterEnabled;
            set
            {
                enterEnabled = value;
                OnNotifyPropertyChanged("EnterEnabled");
            }
        }

        public ICommand SelectedItemChanged { get; set; }

        public ICommand NavigateUpFolder { get; set; }

        /// <summary>
        /// Holds the full path, root first and the shown object last, rebuilt by CreateBreadcrumb.
        /// The four ShortPath collections hold subsets of these same ListViewItem instances for the
        /// collapsed layout used when ShowFullBreadcrumb is false.
        /// </summary>
        public ObservableCollection<ListViewItem> PathElements { get; }
        public ObservableCollection<ListViewItem> ShortPathRootElements { get; }
        public ObservableCollection<ListViewItem> ShortPathLastElements { get; }
        public ObservableCollection<ListViewItem> ShortPathMiddleElements { get; }
        public ObservableCollection<ListViewItem> ShortPathExtendedMiddleElements { get; }

        public BottomBarViewModel(ICommandProvider commandProvider, ITabsService tabsService, IMessageHub messageHub)
        {
            this.messageHub = messageHub;
            this.tabsService = tabsService;
            this.DetailsOpened = false;
            PathElements = new ObservableCollection<ListViewItem>();
            ShortPathRootElements = new ObservableCollection<ListViewItem>();
            ShortPathLastElements = new ObservableCollection<ListViewItem>();
            ShortPathMiddleElements = new ObservableCollection<ListViewItem>();
            ShortPathExtendedMiddleElements = new ObservableCollection<ListViewItem>();
            // Starts in full-breadcrumb mode. CreateBreadcrumb switches to the short layout only
            // for paths of six or more elements.
            ShowFullBreadcrumb = true;

            this.SelectedItemChanged = commandProvider.CreateRelayCommand(ShowFolder);

            // Asks for a move to the parent folder with Movement.Outside. Whether that move is
            // offered comes from OutsideEnabled, which RefreshBreadcrumb sets.
            this.NavigateUpFolder = commandProvider.CreateRelayCommand(parameters =>
            {
                this.messageHub.Publish(new NavigateFolderRequested() { TabId = TabId, Move = Movement.Outside });
            });

            this.ToggleDetails = commandProvider.CreateRelayCommand(parameters =>
            {
                // The local flag is flipped after publishing, whatever the receivers do. The
                // open-details subscription below can also force it to true.
                this.messageHub.Publish<TabChangeRequest>(new TabChangeRequest() { TabId = TabId, Action = TabAction.DetailsToggled });
                this.DetailsOpened = !this.DetailsOpened;
            });
            this.SelectFolder = commandProvider.CreateRelayCommand(parameters =>
            {
                // The command parameter is unboxed straight to Movement, so it must be a boxed
                // Movement value or its underlying integer, otherwise running the command throws
                // InvalidCastException.
                this.messageHub.Publish(new NavigateFolderRequested() { TabId = TabId, Move = (Movement)parameters });
            });

            // Selection changes and removals rebuild the breadcrumb from the message's
            // BreadcrumbObject, falling back to the service's selected path and then its root
            // folder. If all three are null, RefreshBreadcrumb does nothing.
            RegisterForDispose(this.messageHub.Messages<TabChangeRequest>()
                .Where(e => e.TabId == TabId && (e.Action == TabAction.SelectionChanged || e.Action == TabAction.RemoveSelected))
                .Subscribe(e => RefreshBreadcrumb(e.BreadcrumbObject ?? tabsService.SelectedPath ?? tabsService.RootFolder)));
            // Any of the three open-details actions forces the flag on without publishing a
            // toggle, so the next ToggleDetails turns it off.
            RegisterForDispose(this.messageHub.Messages<TabChangeRequest>()
                .Where(e => e.TabId == TabId && (e.Action == TabAction.OpenDetailsRequested || e.Action == TabAction.OpenEditDetailsRequested || e.Action == TabAction.OpenViewDetailsRequested))
                .Subscribe(e => this.DetailsOpened = true));
            // Folder-display requests for this tab rebuild the breadcrumb from the requested
            // folder, and this filter also matches the requests that ShowFolder publishes.
            RegisterForDispose(this.messageHub.Messages<ShowFolderRequested>()
                .Where(e => e.TabId == TabId)
                .Subscribe(e => RefreshBreadcrumb(e.Folder)));
        }

        private void RefreshBreadcrumb(ObjectDescriptor objectDescriptor)
        {
            // Objects without a path are ignored, which leaves the previous breadcrumb and button
            // flags as they were.
            if (objectDescriptor?.Path != null)
            {
                CreateBreadcrumb(objectDescriptor);
                UpEnabled = tabsService.CanMoveUp;
                DownEnabled = tabsService.CanMoveDown;
                // Enter is offered only when something is selected and that selection is not a
                // document.
                EnterEnabled = tabsService.SelectedPath is not null && tabsService.SelectedPath.Type != ObjectType.Document;
                OutsideEnabled = tabsService.CanMoveOutside;
            }
        }

        private void CreateBreadcrumb(ObjectDescriptor listItem)
        {

            if (listItem is not null)
            {
                PathElements.Clear();
                ShortPathRootElements.Clear();
                ShortPathMiddleElements.Clear();
                ShortPathExtendedMiddleElements.Clear();
                ShortPathLastElements.Clear();
                ShowFullBreadcrumb = true;

                // Walks the parent chain up to the object with no parent, inserting at index 0 so
                // the list ends up root first. For example, item b with parent a and root r gives
                // [r, a, b].
                while (listItem.Parent is not null)
                {
                    PathElements.Insert(0, new ListViewItem { Name = GetName(listItem.Path), Path = listItem.Path });
                    listItem = listItem.Parent;
                }
                PathElements.Insert(0, new ListViewItem { Name = GetName(listItem.Path), Path = listItem.Path });

                // The extended middle list always starts with the first one or two path elements.
                ShortPathExtendedMiddleElements.Insert(0, PathElements[0]);
                if (PathElements.Count > 1)
                {
                    ShortPathExtendedMiddleElements.Insert(1, PathElements[1]);
                }

                // Six or more elements switch to the collapsed layout. With six elements p0..p5
                // this gives root = [p0, p1], middle = [p3, p2] (inserting at 0 reverses them),
                // extended middle = [p0, p1, p2, p3] and last = [p4, p5].
                if (PathElements.Count >= 6)
                {
                    ShortPathRootElements.Insert(0, PathElements[0]);
                    ShortPathRootElements.Insert(1, PathElements[1]);
                    for (var i = 2; i <= PathElements.Count - 3; i++)
                    {
                        ShortPathMiddleElements.Insert(0, PathElements[i]);
                        ShortPathExtendedMiddleElements.Insert(i, PathElements[i]);
                    }

                    // Inserting the last element and then the second-to-last at index 0 leaves the
                    // two in path order.
                    ShortPathLastElements.Insert(0, PathElements[PathElements.Count - 1]);
                    ShortPathLastElements.Insert(0, PathElements[PathElements.Count - 2]);
                    ShowFullBreadcrumb = false;
                }
                else
                {
                    // Shorter paths keep ShowFullBreadcrumb true and leave the root and middle
                    // lists empty. This loop runs only for five elements (i = 2).
                    for (var i = 2; i <= PathElements.Count - 3; i++)
                    {
                        ShortPathExtendedMiddleElements.Insert(i - 1, PathElements[i]);
                    }
                    // Four or five elements put the final two in the last list, while one to three
                    // put only the shown object itself there.
                    if (PathElements.Count > 3)
                    {
                        ShortPathLastElements.Insert(0, PathElements[PathElements.Count - 1]);
                        ShortPathLastElements.Insert(0, PathElements[PathElements.Count - 2]);
                    }
                    else
                    {
                        ShortPathLastElements.Insert(0, PathElements[PathElements.Count - 1]);
                    }
                }
            }
        }

        private string GetName(string path)
        {
            // Drops one trailing slash and takes the text after the last remaining slash, so
            // "/a/b/" gives "b". A path with no slash left, such as "/" after trimming, is named
            // "Root".
            var name = path.EndsWith("/") ? path.Substring(0, path.Length - 1) : path;
            var i = name.LastIndexOf("/", StringComparison.CurrentCulture);
            name = i < 0 ? "Root" : name.Substring(i + 1);
            return name;
        }

        private string GetName(DavPath path)
        {
            // A DavPath is named through its string form, so the same trimming rules apply.
            return GetName(path.ToString());
        }

        private void ShowFolder(object param)
        {
            // A parameter that is not a ListViewItem yields null and publishes nothing, and an
            // empty path string is ignored as well.
            var itemPath = (param as ListViewItem)?.Path.ToString();
            if (!string.IsNullOrEmpty(itemPath))
            {
                // The request carries a new ObjectDescriptor holding only the clicked path, plus
                // the item's admin flag.
                this.messageHub.Publish<ShowFolderRequested>(new ShowFolderRequested() { TabId = TabId, Folder = new ObjectDescriptor { Path = ((ListViewItem)param).Path }, IsAdmin = ((ListViewItem)param).IsAdminFolder });
            }
        }
    }
}

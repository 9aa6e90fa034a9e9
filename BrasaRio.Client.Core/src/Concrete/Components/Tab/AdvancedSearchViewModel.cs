/*
 * Backs a tab for building a search. The edited View's SearchCriteria holds the conditions,
 * columns, scope and result limit, and TagSearchConditions mirrors its tag conditions as rows that
 * pair each condition with its tag. Tags picked in a dialog become conditions in both lists, while
 * a quick search condition is shown as formatted text instead of a row. Run, More and Clear pass
 * the view on by publishing ShowFolderRequested on the message hub. Tags, columns and users load
 * at construction when already connected, and again on each reported reconnection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Core.Models.Tags;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Search;
using BrasaRio.Services.Models.Tags;
using BrasaRio.Localizations.Properties.Core;

namespace BrasaRio.Client.Core.Concrete.Components.Tab
{
    public class AdvancedSearchViewModel : BaseTabViewModel
    {
        private readonly ITagsService tagsService;
        private readonly ITabsService tabsService;
        private readonly IFoldersService foldersService;
        private readonly ICommandProvider commandProvider;
        private readonly IDialogsService dialogsService;
        private readonly IMessageHub messageHub;
        private readonly IViewsService viewsService;
        private readonly ISearchService searchService;
        private readonly SearchHelper searchHelper;

        private View searchView;
        private List<PickListValue> users;
        private string quickSearchText;
        /// <summary>
        /// Amount added to the criteria's ResultLimit each time More runs, so a limit of 50 becomes
        /// 100, then 150.
        /// </summary>
        private const int SearchStep = 50;
        private bool moreOptionsShowed;
        /// <summary>
        /// Filled by LoadAllTags; until that completes, the SearchView setter pairs tag conditions
        /// with a null Tag.
        /// </summary>
        private List<ITag> AllTags { get; set; }
        private ObservableCollection<TagSearchConditionView> tagSearchConditions;
        private bool isViewValid;
        /// <summary>
        /// Set only in the constructor, and always to true, so LoadColumns asks for the default
        /// column descriptors rather than the columns of the scope folder.
        /// </summary>
        public bool CreateNew { get; }

        /// <summary>
        /// Assigning a view rebuilds the tag rows and the quick search text from its conditions, so
        /// the rows follow the view that was set last.
        /// </summary>
        public View SearchView
        {
            get => searchView;
            set
            {
                if (value != null)
                {
                    searchView = value;
                    // Rows from the previous view are dropped before the new view's conditions are
                    // read.
                    TagSearchConditions.Clear();
                    // LoadColumns is not awaited, so a view that has no columns gets them after
                    // this setter has already returned.
                    if (value.SearchCriteria?.Columns == null) LoadColumns();
                    CheckQuickSearch();
                    if (value.SearchCriteria?.Conditions != null)
                    {
                        foreach (ISearchCondition condition in value.SearchCriteria?.Conditions)
                        {
                            // The quick search condition is represented by QuickSearchText, which
                            // was set just above, and not by a row.
                            if (condition is QuickSearchCondition) continue;
                            else
                            {
                                // Only tag conditions that carry a tag become rows; any other
                                // condition stays in the criteria without a row.
                                if (condition is TagSearchCondition tagCondition && tagCondition.Tag != null)
                                {
                                    string id = tagCondition.Tag.Id;
                                    // The row's Tag is looked up by id, and it is null when the
                                    // tag list has not loaded yet or has no such id.
                                    TagSearchConditions.Add(new TagSearchConditionView
                                    {
                                        Tag = AllTags?.FirstOrDefault(x => x.Descriptor.Id == id),
                                        Condition = tagCondition
                                    });
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A null view leaves no rows and clears QuickSearchText.
                    searchView = null;
                    TagSearchConditions.Clear();
                    CheckQuickSearch();
                }
                OnNotifyPropertyChanged(nameof(SearchView));
            }
        }

        public List<PickListValue> Users
        {
            get => users;
            set
            {
                users = value;
                OnNotifyPropertyChanged(nameof(Users));
            }
        }

        /// <summary>
        /// A null view, criteria or condition list makes the lifted comparison false, so a search
        /// with no conditions can never run.
        /// </summary>
        public bool CanRunSearch => SearchView?.SearchCriteria?.Conditions?.Count > 0 && IsViewValid;

        public string QuickSearchText
        {
            get => quickSearchText;
            set
            {
                quickSearchText = value;
                OnNotifyPropertyChanged(nameof(QuickSearchText));
            }
        }

        /// <summary>
        /// The getter falls back to false when there is no view or criteria, but the setter needs
        /// both to exist.
        /// </summary>
        public bool CanLoadMore
        {
            get => SearchView?.SearchCriteria?.CanLoadMore ?? false;
            set
            {
                SearchView.SearchCriteria.CanLoadMore = value;
                OnNotifyPropertyChanged(nameof(CanLoadMore));
            }
        }

        public bool MoreOptionsShowed
        {
            get => moreOptionsShowed;
            set
            {
                moreOptionsShowed = value;
                OnNotifyPropertyChanged(nameof(MoreOptionsShowed));
            }
        }

        public ObservableCollection<TagSearchConditionView> TagSearchConditions
        {
            get => tagSearchConditions;
            set
            {
                tagSearchConditions = value;
                OnNotifyPropertyChanged(nameof(TagSearchConditions));
            }
        }

        public bool IsViewValid
        {
            get => isViewValid;
            set
            {
                isViewValid = value;
                OnNotifyPropertyChanged(nameof(IsViewValid));
            }
        }

        public ICommand AddConditionColumns { get; set; }
        public ICommand ChooseColumns { get; set; }
        public ICommand SaveAs { get; set; }
        public ICommand SaveView { get; set; }
        public ICommand Clear { get; set; }
        public ICommand Run { get; set; }
        public ICommand More { get; set; }
        public ICommand DeleteCondition { get; set; }

        public ICommand ShowMoreOptions { get; set; }

        public BlockScreenViewModel BlockScreenModel { get; set; }

        public AdvancedSearchViewModel(ICommandProvider commandProvider, IDialogsService dialogsService,
            ITagsService tagsService, ITabsService tabsService, IFoldersService foldersService, IViewsService viewsService, ISearchService searchService, SearchHelper searchHelper,
            IContext context, IMessageHub messageHub, BlockScreenViewModel blockScreenViewModel)
        {
            this.foldersService = foldersService;
            this.tagsService = tagsService;
            this.tabsService = tabsService;
            this.commandProvider = commandProvider;
            this.dialogsService = dialogsService;
            this.messageHub = messageHub;
            this.viewsService = viewsService;
            this.searchService = searchService;
            this.searchHelper = searchHelper;
            CreateNew = true;
            BlockScreenModel = blockScreenViewModel;

            TagSearchConditions = new ObservableCollection<TagSearchConditionView>();

            CreateCommands();

            // Column changes arrive for every tab; the TabId check keeps only the ones meant for
            // this tab.
            IDisposable subscription = messageHub.Messages<ColumnsChanged>().Subscribe(e =>
            {
                if (e.TabId == TabId)
                {
                    SearchView.SearchCriteria.Columns = e.Columns;
                }
            });
            RegisterForDispose(subscription);

            // Each reconnection reloads tags, columns and users in that order, awaiting each load
            // before starting the next.
            IDisposable subscriptionConnectionChanged = messageHub.Messages<ConnectionChanged>().Subscribe(async e =>
            {
                if (e.IsConnected)
                {
                    await LoadAllTags();
                    await LoadColumns();
                    await LoadUsers();
                }
            });
            RegisterForDispose(subscriptionConnectionChanged);

            // The first load runs on a thread-pool task and only when already connected. The
            // constructor returns before it finishes, so the Users change notification is raised
            // from that task.
            Task.Run(async () =>
            {
                if (context.IsConnected)
                {
                    await LoadAllTags();
                    await LoadColumns();
                    await LoadUsers();
                }
            });
        }

        private async Task LoadUsers()
        {
            Users = await searchService.GetUsersList();
        }

        /// <summary>
        /// Finds the first quick search condition and places its text inside the localized message;
        /// with none, QuickSearchText becomes null so nothing is shown.
        /// </summary>
        private void CheckQuickSearch()
        {
            ISearchCondition condition = searchView?.SearchCriteria?.Conditions?.FirstOrDefault(c => c is QuickSearchCondition);
            if (condition is QuickSearchCondition quickSearchCondition)
            {
                QuickSearchText = string.Format(CoreTerms.AdvancedSearch_Message_SearchNameOrContentsContains, quickSearchCondition.Text);
            }
            else
            {
                QuickSearchText = null;
            }
        }

        private void CreateCommands()
        {
            // The dialog starts with no existing or required tags and hands the chosen tag ids
            // back to AddSearchConditions.
            AddConditionColumns = commandProvider.CreateRelayCommand(p =>
            {
                dialogsService.Open<AddTagsParameters>(Dialog.AddTags, new AddTagsParameters
                {
                    ActionType = AddTagsActionType.AddSearchConditions,
                    ExistingTagIds = new List<string>(),
                    RequiredTagIds = new List<string>(),
                    AddCallback = AddSearchConditions
                });
            });

            // The dialog is given the criteria's current Columns list.
            ChooseColumns = commandProvider.CreateRelayCommand(p => { dialogsService.Open<List<ITagDescriptor>>(Dialog.FolderColumns, SearchView.SearchCriteria.Columns); });

            // Run is enabled only when Validate passes, and it asks for the search to run in this
            // tab over the criteria's scope folder.
            Run = commandProvider.CreateRelayCommand(o => Validate(), (tabIdObj) =>
            {
                messageHub.Publish(new ShowFolderRequested
                {
                    SearchView = SearchView,
                    TabId = TabId,
                    Folder = SearchView.SearchCriteria?.Scope,
                    Action = OpenTabAction.RunSearch
                });
            });

            // More widens ResultLimit by SearchStep and runs the same view again, for example
            // going from 50 to 100 results. It targets the active tab, or Guid.Empty when no tab
            // is active.
            More = commandProvider.CreateRelayCommand(o => Validate(), (tabIdObj) =>
            {
                SearchView.SearchCriteria.ResultLimit = SearchView.SearchCriteria.ResultLimit + SearchStep;
                messageHub.Publish(new ShowFolderRequested
                {
                    SearchView = SearchView,
                    TabId = tabsService.ActiveTabId ?? Guid.Empty,
                    Folder = SearchView.SearchCriteria?.Scope,
                    Action = OpenTabAction.RunSearch
                });
            });

            // Clear is enabled only while the criteria hold conditions. It empties both the
            // criteria and the rows, resets the quick search text and publishes a ClearSearch
            // request.
            Clear = commandProvider.CreateRelayCommand(o => SearchView?.SearchCriteria?.Conditions?.Count > 0, (tabIdObj) =>
            {
                SearchView?.SearchCriteria.Conditions.Clear();
                TagSearchConditions.Clear();
                CheckQuickSearch();
                messageHub.Publish(new ShowFolderRequested
                {
                    SearchView = SearchView,
                    Folder = SearchView.SearchCriteria?.Scope,
                    TabId = tabsService.ActiveTabId ?? Guid.Empty,
                    Action = OpenTabAction.ClearSearch
                });
            });

            // The parameter is either the string QuickSearch or a TagSearchConditionView. Removing
            // a condition from both the rows and the criteria keeps the two lists in step.
            DeleteCondition = commandProvider.CreateRelayCommand(o =>
            {
                if (o.ToString() == "QuickSearch")
                {
                    ISearchCondition condition = searchView?.SearchCriteria?.Conditions?.FirstOrDefault(c => c is QuickSearchCondition);
                    if (condition != null)
                    {
                        SearchView?.SearchCriteria.Conditions.Remove(condition);
                    }

                    CheckQuickSearch();
                }
                else
                {
                    TagSearchConditionView searchCondition = o as TagSearchConditionView;
                    TagSearchConditions.Remove(searchCondition);

                    SearchView?.SearchCriteria.Conditions.Remove(searchCondition.Condition);
                }
            });

            // Saving in place needs an Id, which an unsaved view lacks; for that case SaveAs opens
            // the save dialog instead.
            SaveView = commandProvider.CreateRelayCommand(o => Validate() && !string.IsNullOrEmpty(SearchView?.Id), o =>
            {
                viewsService.Save(SearchView);
            });

            SaveAs = commandProvider.CreateRelayCommand(o => Validate(), o =>
            {
                dialogsService.Open<View>(Dialog.SaveView, SearchView);
            });

            ShowMoreOptions = commandProvider.CreateRelayCommand(o =>
            {
                MoreOptionsShowed = !MoreOptionsShowed;
            });
        }

        /// <summary>
        /// On top of CanRunSearch, every row holding a string, picklist or content condition must
        /// have a non-empty Value. Rows with other condition types pass unchecked, and the quick
        /// search condition is not examined here.
        /// </summary>
        private bool Validate()
        {
            if (!CanRunSearch) return false;
            foreach (var condition in TagSearchConditions)
            {
                if (condition.Condition is StringSearchCondition stringSearchCondition)
                {
                    if (string.IsNullOrEmpty(stringSearchCondition.Value)) return false;
                    continue;
                }
                if (condition.Condition is PicklistSearchCondition picklistSearchCondition)
                {
                    if (string.IsNullOrEmpty(picklistSearchCondition.Value)) return false;
                    continue;
                }
                if (condition.Condition is ContentSearchCondition contentSearchCondition)
                {
                    if (string.IsNullOrEmpty(contentSearchCondition.Value)) return false;
                }
            }
            return true;
        }

        private async Task LoadAllTags()
        {
            AllTags = await tagsService.AllTags();
        }

        /// <summary>
        /// Does nothing when there is no view or criteria; otherwise it replaces the criteria's
        /// columns with the loaded descriptors.
        /// </summary>
        private async Task LoadColumns()
        {
            if (SearchView?.SearchCriteria != null)
            {
                var columns = CreateNew
                    ? await foldersService.DefaultColumnDescriptors()
                    : await foldersService.Columns(SearchView?.SearchCriteria.Scope);
                SearchView.SearchCriteria.Columns = columns;
            }
        }

        /// <summary>
        /// Each id that matches a loaded tag gets a condition built by SearchHelper, which is added
        /// to the criteria and shown as a row. Ids with no match are skipped, and an id listed
        /// twice adds two conditions.
        /// </summary>
        private void AddSearchConditions(List<string> tagIds)
        {
            foreach (var tagId in tagIds)
            {
                ITag tag = AllTags.FirstOrDefault(t => t.Descriptor.Id == tagId);
                if (tag != null)
                {
                    TagSearchCondition searchCondition = searchHelper.CreateCondition(tag);
                    SearchView.SearchCriteria.Conditions.Add(searchCondition);
                    TagSearchConditions.Add(new TagSearchConditionView
                    {
                        Tag = tag,
                        Condition = searchCondition
                    });
                }
            }
        }
    }
}

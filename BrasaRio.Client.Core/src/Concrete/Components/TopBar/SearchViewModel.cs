/*
 * Runs the top-bar search box. Typing at least three characters, when a dropdown search type is
 * set, fetches tag and object suggestions and builds five predefined search choices. Picking a
 * suggestion or a recent search, or running the search command, turns the choice into
 * SearchCriteria. That criteria is sent as an OpenTabRequested or a ShowFolderRequested message,
 * chosen by the OpenSearchInNewTab preference. Preferences are loaded at construction and again on
 * each preferences change request, and recent searches are reloaded whenever a ConnectionChanged
 * message reports a connection. The scope is the single selected folder, otherwise the tabs
 * service's root folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Preferences;
using BrasaRio.Services.Models.Search;
using ListViewItem = BrasaRio.Services.Models.ListViewItem;

namespace BrasaRio.Client.Core.Concrete.Components.TopBar
{
    public class SearchViewModel : BaseViewModel
    {
        private readonly IUiPreferencesService UiPreferencesService;
        /// <summary>
        /// Resolved lazily; its Value is first read when a scope is computed, a search is opened or
        /// a suggestion is shown.
        /// </summary>
        private readonly Lazy<ITabsService> TabsService;
        private readonly ISearchService SearchService;
        private readonly IMessageHub MessageHub;
        private List<ITag> tagsResults;
        private List<ListViewItem> documentsResult;
        private ObservableCollection<QuickSearchListItem> recentQuickSearches;
        private List<SearchListItem> contentsResult;
        /// <summary>
        /// Null until LoadAllTags runs, which only ShowTab calls; GetSearchConditions is reached
        /// only from ShowTab, so the tags are loaded by the time it reads them.
        /// </summary>
        private List<ITag> AllTags { get; set; }
        /// <summary>
        /// Lazy, so the tag service is first resolved inside LoadAllTags.
        /// </summary>
        private readonly Lazy<ITagsService> TagsService;
        private readonly CommandHelper CommandHelper;
        private readonly SearchHelper SearchHelper;

        /// <summary>The number of chars needed to start simple search</summary>
        private const int StartSimpleSearchLength = 3;

        /// <summary>
        /// Backing field for SearchText; assigning the field directly would skip the popup and
        /// suggestion logic in the setter.
        /// </summary>
        private string searchText;

        private bool isConnected;

        /// <summary>
        /// Determines whether app is connected to the server
        /// </summary>
        public bool IsConnected
        {
            get { return this.isConnected; }
            set
            {
                this.isConnected = value;
                this.OnNotifyPropertyChanged(nameof(IsConnected));
            }
        }

        /// <summary>
        /// Controls the suggestions popup; it is opened only by the SearchText setter and closed by
        /// the commands, ShowTab and the None search type.
        /// </summary>
        private bool popupOpened;

        public bool PopupOpened
        {
            get { return this.popupOpened; }
            set
            {
                this.popupOpened = value;
                this.OnNotifyPropertyChanged(nameof(PopupOpened));
            }
        }
        /// <summary>
        /// Controls the dropdown popup, opened only by OpenDropdownSearch and closed before any
        /// search is opened from the box.
        /// </summary>
        private bool dropdownPopupOpened;

        public bool DropdownPopupOpened
        {
            get { return this.dropdownPopupOpened; }
            set
            {
                this.dropdownPopupOpened = value;
                this.OnNotifyPropertyChanged(nameof(DropdownPopupOpened));
            }
        }

        /// <summary>
        /// Typing drives suggestions from here. A value of null, or one shorter than
        /// StartSimpleSearchLength, leaves both the popup and the last lists untouched, so "ab"
        /// changes nothing while "abc" starts a lookup.
        /// </summary>
        public string SearchText
        {
            get { return this.searchText; }
            set
            {
                this.searchText = value;
                if (this.DropdownSearchType == DropdownSearchType.None)
                {
                    // With no dropdown search type, suggestions are never fetched and the popup is
                    // kept closed on every keystroke.
                    this.PopupOpened = false;
                }
                else
                {
                    if (value?.Length >= StartSimpleSearchLength)
                    {
                        // UpdateSearchList is async void, so the popup opens at once and the lists
                        // fill in later, when the service calls finish.
                        UpdateSearchList(value);
                        this.PopupOpened = true;
                    }
                }
                this.OnNotifyPropertyChanged(nameof(SearchText));
            }
        }

        public List<ITag> TagsResults
        {
            get { return this.tagsResults; }
            set
            {
                this.tagsResults = value;
                this.OnNotifyPropertyChanged(nameof(TagsResults));
            }
        }

        public ObservableCollection<QuickSearchListItem> RecentQuickSearches
        {
            get { return this.recentQuickSearches; }
            set
            {
                this.recentQuickSearches = value;
                this.OnNotifyPropertyChanged(nameof(RecentQuickSearches));
            }
        }

        public List<ListViewItem> DocumentsResult
        {
            get { return this.documentsResult; }
            set
            {
                this.documentsResult = value;
                this.OnNotifyPropertyChanged(nameof(DocumentsResult));
            }
        }

        public List<SearchListItem> ContentResult
        {
            get { return this.contentsResult; }
            set
            {
                this.contentsResult = value;
                this.OnNotifyPropertyChanged(nameof(ContentResult));
            }
        }
        
        /// <summary>
        /// Commands bound by the view and assigned once in the constructor.
        /// </summary>
        public ICommand ClearRecentSearches { get; set; }

        public ICommand SearchCommand { get; set; }

        public ICommand ClearSearch { get; set; }

        public ICommand OpenDropdownSearch { get; set; }

        public ICommand OpenAdvancedSearch { get; set; }

        public ICommand TreeviewSelectedItemChanged { get; set; }



        private readonly IPreferencesService preferencesService;

        private DropdownSearchType dropdownSearchType;
        /// <summary>
        /// Only LoadPreferences assigns this. Until the first load finishes it keeps the enum's
        /// default value.
        /// </summary>
        public DropdownSearchType DropdownSearchType
        {
            get { return this.dropdownSearchType; }
            private set
            {
                this.dropdownSearchType = value;
                this.OnNotifyPropertyChanged("DropdownSearchType");
            }
        }

        private bool openSearchInNewTab;
        public bool OpenSearchInNewTab
        {
            get { return this.openSearchInNewTab; }
            set
            {
                this.openSearchInNewTab = value;
                this.OnNotifyPropertyChanged("OpenSearchInNewTab");
            }
        }

        /// <summary>
        /// Recomputed on every read from the current selection, so each use reflects the selection
        /// at that moment.
        /// </summary>
        public ExtendedObjectDescriptor SearchScope => this.GetSearchScope();

        public SearchViewModel(
            IMessageHub messageHub,
            ICommandProvider commandProvider,
            CommandHelper commandHelper,
            ISearchService searchService,
            SearchHelper searchHelper,
            Lazy<ITagsService> tagsService,
            IUiPreferencesService uiPreferencesService,
            IPreferencesService preferencesService,
            IFileSystemHelper fileSystemHelper,
            Lazy<ITabsService> tabsService)
        {
            this.TabsService = tabsService;
            this.SearchService = searchService;
            this.MessageHub = messageHub;
            this.CommandHelper = commandHelper;
            this.TagsService = tagsService;
            this.SearchHelper = searchHelper;
            this.preferencesService = preferencesService;
            this.UiPreferencesService = uiPreferencesService;

            #region Commands

            // Enabled only while there is text. Closing both popups first means the empty text,
            // which is below the length threshold, leaves them closed. The suggestion lists
            // themselves are not cleared.
            ClearSearch = commandProvider.CreateRelayCommand(o => !string.IsNullOrEmpty(this.SearchText),
                o =>
                {
                    this.PopupOpened = false;
                    this.DropdownPopupOpened = false;
                    this.SearchText = "";

                });

            // Start with empty collections so bindings never see null before the first query or
            // load.
            this.TagsResults = new List<ITag>();
            this.DocumentsResult = new List<ListViewItem>();
            this.RecentQuickSearches = new ObservableCollection<QuickSearchListItem>();
            this.ContentResult = new List<SearchListItem>();

            // Every selected item in the suggestion tree goes to ShowTab, which dispatches on the
            // item's type.
            this.TreeviewSelectedItemChanged = commandProvider.CreateRelayCommand(async o => await this.ShowTab(o));

            // Runs on the thread pool and is not awaited, so the constructor returns before the
            // search type and new-tab preference are known.
            Task.Run(async () => await this.LoadPreferences());

            // Handled on the dispatcher because the handler sets bound properties. Any connection
            // change clears the search text, and only a reconnect reloads recent searches.
            var connectionChangedSubscription = messageHub
                .Messages<ConnectionChanged>()
                .ObserveOnDispatcher()
                .Subscribe(e =>
                {
                    IsConnected = e.IsConnected;

                    this.SearchText = string.Empty;

                    if (this.IsConnected)
                    {
                        this.LoadUiPreferences();
                    }
                });
            // The subscription is handed to RegisterForDispose together with the preferences
            // subscription below.
            this.RegisterForDispose(connectionChangedSubscription);

            this.OpenDropdownSearch = commandProvider.CreateRelayCommand(o =>
            {
                this.DropdownPopupOpened = true;
            });
            
            // Opens an empty search at the current scope. Unlike SearchCommand, it adds no
            // condition, passes no OpenTabAction and records no recent search.
            this.OpenAdvancedSearch = commandProvider.CreateRelayCommand((o) =>
            {
                this.DropdownPopupOpened = false;
                this.PopupOpened = false;
                // The name is the folder name of the scope path as returned by fileSystemHelper.
                var scope = this.SearchScope;
                this.OpenSearch(
                    scope.Path.ToString(),
                    this.SearchScope.IsAdminFolder,
                    fileSystemHelper.FolderName(scope.Path.ToString()),
                    new SearchCriteria()
                    {
                        Scope = this.SearchScope,
                        Conditions = new List<ISearchCondition>()
                    });
            });

            #endregion Commands

            // Replacing the collection raises RecentQuickSearches's change notification, and the
            // empty list is then saved over the stored searches.
            this.ClearRecentSearches = commandProvider.CreateRelayCommand(o =>
            {
                RecentQuickSearches = new ObservableCollection<QuickSearchListItem>();
                uiPreferencesService.SaveSearches(this.RecentQuickSearches.ToList());
            });

            // Enabled only while there is text. It records the text and scope as a recent search,
            // then opens a search with one QuickSearchCondition and RunSearch.
            this.SearchCommand = commandProvider.CreateRelayCommand(o =>!string.IsNullOrEmpty(this.SearchText),
                o =>
                {
                    this.PopupOpened = false;
                    this.DropdownPopupOpened = false;
                    this.AddRecentQuickSearch(new QuickSearchListItem { Name = this.SearchText, Scope = this.SearchScope });
                    var scope = this.SearchScope;
                    this.OpenSearch(
                        scope.Path.ToString(),
                        this.SearchScope.IsAdminFolder,
                        fileSystemHelper.FolderName(scope.Path.ToString()),
                        new SearchCriteria()
                        {
                            Scope = this.SearchScope,
                            Conditions = new List<ISearchCondition>
                            {
                                new QuickSearchCondition
                                {
                                    Text = this.SearchText
                                }
                            }
                        },
                        OpenTabAction.RunSearch);
                });

            // Only PreferencesChangeRequested messages reload preferences. The handler is not
            // marshalled to the dispatcher, unlike the connection handler.
            var commonChangeRequest = messageHub
               .Messages<CommonChangeRequest>()
               .Where(m => m.Action == CommonAction.PreferencesChangeRequested)
               .Subscribe(async e =>
               {
                   await this.LoadPreferences();
               });
            this.RegisterForDispose(commonChangeRequest);
        }

        /// <summary>
        /// Copies the two search settings this view model uses from the loaded preferences; their
        /// setters raise the change notifications.
        /// </summary>
        private async Task LoadPreferences()
        {
            var preferences = await this.preferencesService.Load();
            this.DropdownSearchType = preferences.DropdownSearch;

            this.OpenSearchInNewTab = preferences.OpenSearchInNewTab;
        }

        /// <summary>
        /// Scopes to the selection only when exactly one item is selected and it is a folder. Two
        /// selected folders, or one selected document, fall back to RootFolder.
        /// </summary>
        private ExtendedObjectDescriptor GetSearchScope()
        {
            if (this.CommandHelper.ActiveSelection.Count == 1 && this.CommandHelper.ActiveSelection[0].Type == ObjectType.Folder) return new ExtendedObjectDescriptor
            {
                Path = this.CommandHelper.ActiveSelection[0].Path,
                IsAdminFolder = this.CommandHelper.ActiveSelection[0].IsAdminFolder
            };
            return this.TabsService.Value.RootFolder;
        }

        private async Task LoadAllTags()
        {
            AllTags = await this.TagsService.Value.AllTags();
        }

        /// <summary>
        /// async void, so callers do not wait. The list is emptied first, so the old entries are
        /// gone while the load runs. If RecentSearches is null, the list stays empty.
        /// </summary>
        private async void LoadUiPreferences()
        {
            this.RecentQuickSearches = new ObservableCollection<QuickSearchListItem>();
            var uiPreferences = await this.UiPreferencesService.Load();
            var splitSearches = uiPreferences.RecentSearches;
            if (splitSearches != null)
            {
                // Keeps only the first ten stored entries. A saved list of 15 shows entries 0 to
                // 9, and a list of 4 is used whole.
                splitSearches = splitSearches.Count >= 10 ? splitSearches.GetRange(0, 10) : splitSearches;

                this.RecentQuickSearches = new ObservableCollection<QuickSearchListItem>(splitSearches);
            }
        }

        /// <summary>
        /// Ignores anything that is not a QuickSearchListItem. The stored scope is used rather than
        /// the current selection.
        /// </summary>
        private void OpenRecentSearchResult(object parameters)
        {
            var recentSearchResult = parameters as QuickSearchListItem;
            if (recentSearchResult != null)
            {
                this.OpenSearch(
                    recentSearchResult.Scope.Path.ToString(),
                    recentSearchResult.Scope.IsAdminFolder,
                    string.Format(CoreTerms.Search_Label_In, recentSearchResult.Name, recentSearchResult.Scope.Path),
                    new SearchCriteria
                    {
                        Scope = recentSearchResult.Scope,
                        Conditions = new List<ISearchCondition>()
                        {
                            new QuickSearchCondition()
                            {
                                Text = recentSearchResult.Name
                            }
                        }
                    },
                    OpenTabAction.RunSearch);
            }
        }

        /// <summary>
        /// The entry is inserted at the start of the collection that is shown, and the whole list is saved. The
        /// ten-entry cap applies only when loading.
        /// </summary>
        private void AddRecentQuickSearch(QuickSearchListItem searchItem)
        {
            this.RecentQuickSearches.Insert(0, searchItem);
            this.OnNotifyPropertyChanged("RecentQuickSearches");
            // Saves the whole visible list, so the stored searches can grow past ten until the
            // next load trims the view.
            this.UiPreferencesService.SaveSearches(this.RecentQuickSearches.ToList());
        }

        /// <summary>
        /// Publishes the search request rather than running it. With OpenSearchInNewTab the path
        /// opens a new tab, otherwise the active tab is redirected to that folder. Both messages
        /// carry the same criteria, action and formatted name.
        /// </summary>
        private void OpenSearch(
            string path, 
            bool isAdmin, 
            string name, 
            SearchCriteria searchCriteria,
            OpenTabAction? action = null)
        {
            if (this.OpenSearchInNewTab)
            {
                this.MessageHub.Publish(
                    new OpenTabRequested
                    {
                        Path = path,
                        IsAdmin = isAdmin,
                        Name = string.Format(CoreTerms.Search_Label_Searching, name),
                        SearchView = new View
                        {
                            SearchCriteria = searchCriteria
                        },
                        Action = action
                    });
            }
            else
            {
                this.MessageHub.Publish(
                    new ShowFolderRequested
                    {
                        TabId = this.TabsService.Value.ActiveTabId ?? Guid.Empty,
                        Name = string.Format(CoreTerms.Search_Label_Searching, name),
                        IsAdmin = isAdmin,
                        Folder = new ObjectDescriptor
                        {
                            Path = new WebDavClient.Models.DavPath(path)
                        },
                        SearchView = new View
                        {
                            SearchCriteria = searchCriteria
                        },
                        Action = action
                    });
            }
        }

        /// <summary>
        /// Reloads all tags on every call before dispatching. Each type check is independent, and
        /// the type decides the scope and condition. Tag, object and predefined choices search from
        /// RootFolder rather than the current selection.
        /// </summary>
        private async Task ShowTab(object param)
        {
            await this.LoadAllTags();

            // Recent searches close both popups here. The other branches instead clear SearchText,
            // which is below the length threshold and so starts no new lookup.
            if (param is QuickSearchListItem)
            {
                this.PopupOpened = false;
                this.DropdownPopupOpened = false;
                this.OpenRecentSearchResult(param);
            }

            if (param is ITag tagsResult)
            {
                this.SearchText = string.Empty;
                // A tag choice builds its condition through SearchHelper.CreateCondition and
                // passes no OpenTabAction, unlike the other branches.
                this.OpenSearch(
                    this.TabsService.Value.RootFolder.Path.ToString(),
                    this.TabsService.Value.RootFolder.IsAdminFolder,
                    tagsResult.Descriptor.DisplayName,
                    new SearchCriteria()
                    {
                        Scope = new ObjectDescriptor()
                        {
                            Path = this.TabsService.Value.RootFolder.Path,
                        },
                        Conditions = new List<ISearchCondition>
                        {
                            this.SearchHelper.CreateCondition(tagsResult)
                        }
                    });
            }
            
            if (param is ListViewItem documentsResult)
            {
                this.SearchText = string.Empty;
                // Documents match on the file-name tag and every other object type on the
                // folder-name tag. If the tag is not among AllTags, tag is null.
                ITag tag = documentsResult.Type == ObjectType.Document
                    ? this.AllTags.FirstOrDefault(t => t.Descriptor.Id == "BRASARIO:file-name")
                    : this.AllTags.FirstOrDefault(t => t.Descriptor.Id == "BRASARIO:folder-name");

                // Searches for an exact name match (Is) on the chosen item's name, unlike the
                // predefined name choices, which use Contains.
                this.OpenSearch(
                    this.TabsService.Value.RootFolder.Path.ToString(),
                    this.TabsService.Value.RootFolder.IsAdminFolder,
                    documentsResult.Name,
                    new SearchCriteria()
                    {
                        Scope = new ObjectDescriptor()
                        {
                            Path = this.TabsService.Value.RootFolder.Path,
                        },
                        Conditions = new List<ISearchCondition>()
                        {
                            new StringSearchCondition
                            {
                                // Null when the tag lookup above found nothing.
                                Tag = tag?.Descriptor,
                                Value = documentsResult.Name,
                                Operator =StringSearchOperator.Is
                            }
                        }
                    },
                    OpenTabAction.RunSearch);
            }

            if (param is SearchListItem searchListItem)
            {
                this.SearchText = string.Empty;
                // The predefined choice's Type decides the condition, built by GetSearchConditions
                // from the raw query stored in Value.
                this.OpenSearch(
                    this.TabsService.Value.RootFolder.Path.ToString(),
                    this.TabsService.Value.RootFolder.IsAdminFolder,
                    searchListItem.Name,
                    new SearchCriteria()
                    {
                        Scope = new ObjectDescriptor()
                        {
                            Path = this.TabsService.Value.RootFolder.Path,
                        },
                        Conditions = this.GetSearchConditions(searchListItem)
                    },
                    OpenTabAction.RunSearch);
            }
        }

        /// <summary>
        /// Maps each predefined choice to a single condition. The first four look up their tag in
        /// AllTags by descriptor id, and a missing id leaves Tag null. NameOrContentInclude uses a
        /// QuickSearchCondition with no tag.
        /// </summary>
        private List<ISearchCondition> GetSearchConditions(SearchListItem searchListItem)
        {
            switch (searchListItem.Type)
            {
                case PredefinedSearchType.DocumentMatch:
                    return new List<ISearchCondition>
                        {
                            new StringSearchCondition
                            {
                                Tag = this.AllTags.FirstOrDefault(t=> t.Descriptor.Id == "BRASARIO:file-name")?.Descriptor,
                                Value = searchListItem.Value,
                                Operator =StringSearchOperator.Contains
                            }
                        };
                case PredefinedSearchType.FolderMatch:
                    return new List<ISearchCondition>
                        {
                            new StringSearchCondition
                            {
                                Tag = this.AllTags.FirstOrDefault(t => t.Descriptor.Id == "BRASARIO:folder-name")?.Descriptor,
                                Value = searchListItem.Value,
                                Operator =StringSearchOperator.Contains
                            }
                        };
                case PredefinedSearchType.NameMatch:
                    return new List<ISearchCondition>
                        {
                            new StringSearchCondition
                            {
                                Tag = this.AllTags.FirstOrDefault(t=> t.Descriptor.Id == "DAV:displayname")?.Descriptor,
                                Value = searchListItem.Value,
                                Operator =StringSearchOperator.Contains
                            }
                        };
                // Content search matches the query as a phrase rather than with Contains.
                case PredefinedSearchType.ContentInclude:
                    return new List<ISearchCondition>
                        {
                            new ContentSearchCondition
                            {
                                Tag = this.AllTags.FirstOrDefault(t=> t.Descriptor.Id == "BRASARIO:content-search")?.Descriptor,
                                Value = searchListItem.Value,
                                Operator = ContentSearchOperator.Phrase
                            }
                        };
                case PredefinedSearchType.NameOrContentInclude:
                    return new List<ISearchCondition>
                        {
                            new QuickSearchCondition()
                            {
                                Text = searchListItem.Value
                            }
                        };
                default:
                    // Any PredefinedSearchType not listed above throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Clears all three lists for an empty query. Otherwise it fetches tags, then objects
        /// within the current SearchScope, then builds the fixed choices, assigning each list as
        /// soon as it is ready.
        /// </summary>
        private async void UpdateSearchList(string searchQuery)
        {
            if (searchQuery == "")
            {
                this.TagsResults = new List<ITag>();
                this.DocumentsResult = new List<ListViewItem>();
                this.ContentResult = new List<SearchListItem>();
            }
            else
            {
                try
                {
                    // get top 10 tags
                    var tagsResults = await this.SearchService.SuggestTags(searchQuery);
                    // A null reply keeps the previous tag list rather than clearing it; the same
                    // holds for objects below.
                    if (tagsResults != null)
                    {
                        // Keeps the first ten tags in service order. For example, 14 suggestions
                        // become items 0 to 9.
                        this.TagsResults = tagsResults.Count >= 10 ? tagsResults.GetRange(0, 10) : tagsResults;
                    }
                    // get top 10 documents
                    var documentsResult = await this.SearchService.SuggestObjects(new SimpleSearchParameters
                    {
                        Text = searchQuery,
                        Folder = this.SearchScope
                    });

                    if (documentsResult != null)
                    {
                        // With ten or more objects, the list is sorted by name and the first ten
                        // are kept. Fewer than ten are kept unsorted in service order, so 12
                        // results come back sorted while 9 do not.
                        this.DocumentsResult = documentsResult.Count >= 10 ? documentsResult.OrderBy(d => d.Name).Take(10).ToList() : documentsResult;
                    }

                    // Always five choices in this fixed order. Each carries the raw query as
                    // Value, and its Type selects the condition in GetSearchConditions.
                    this.ContentResult = new List<SearchListItem>
                        {
                            new SearchListItem
                            {
                                Name = string.Format(CoreTerms.Search_Label_DocumentNameMatches, searchQuery),
                                Value = searchQuery,
                                Type = PredefinedSearchType.DocumentMatch
                            },
                            new SearchListItem
                            {
                                Name = string.Format(CoreTerms.Search_Label_FolderNameMatches, searchQuery),
                                Value = searchQuery,
                                Type = PredefinedSearchType.FolderMatch
                            },
                            new SearchListItem
                            {
                                Name = string.Format(CoreTerms.Search_Label_DocumentOrFolderNameMatches, searchQuery),
                                Value = searchQuery,
                                Type = PredefinedSearchType.NameMatch
                            },
                            new SearchListItem
                            {
                                Name = string.Format(CoreTerms.Search_Label_ContentIncludes, searchQuery),
                                Value = searchQuery,
                                Type = PredefinedSearchType.ContentInclude
                            },
                            new SearchListItem
                            {
                                Name = string.Format(CoreTerms.Search_Label_NameMatchesOrContentIncludes, searchQuery),
                                Value = searchQuery,
                                Type = PredefinedSearchType.NameOrContentInclude
                            }
                        };
                }
                catch (Exception)
                {
                    // Any failure clears all three lists, including tags that were already set.
                    this.TagsResults = new List<ITag>();
                    this.DocumentsResult = new List<ListViewItem>();
                    this.ContentResult = new List<SearchListItem>();
                }
            }
        }

    }
}

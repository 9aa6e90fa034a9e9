/*
 * Drives a two-tab panel: a list of the current user's matters (folders marked with a matter tag)
 * and a form that creates a new matter from a repository template. The constructor wires the three
 * commands, picks the parent folder from the settings, then raises MyMattersTabInitialization.
 * That handler loads the repository tags, searches for matters and selects the newest one.
 * Selecting tab 1 raises NewMatterTabInitialization, which loads child folders and matter
 * templates. InitializeTags must finish before UpdateMyMattersTab or UpdateNewMatterTab run,
 * because both read allTags and the resolved Tag fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BrasaRio.Pipeline.AddInViews;
using BrasaRio.Pipeline.AddInViews.Models;
using BrasaRio.Pipeline.AddInViews.Models.Search;
using BrasaRio.Plugin.MatterManager.Annotations;
using BrasaRio.Plugin.MatterManager.SettingsUI;
using BrasaRio.PluginControls.TagValuesEditor;

namespace BrasaRio.Plugin.MatterManager.PanelUI
{
    /// <summary>
    /// Implements INotifyDataErrorInfo only through validationErrors; the create button is gated by
    /// CanCreateNewMatter rather than by these errors.
    /// </summary>
    class MatterManagerPanelViewModel : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        /// <summary>
        /// The tag name used to identify that a folder is a Matter
        /// </summary>
        private const string MatterManagerTagId = "matter_manager";
        /// <summary>
        /// The tag name used to store the matter name, stored on the same folder as <see cref="MatterManagerTagId"/>
        /// </summary>
        private const string MatterNameTagId = "matter_name";
        /// <summary>
        /// The name of the tag for the name of the template applied to a new matter. Uses the standard tag name that is used by the underlying Pipeline
        /// </summary>
        private const string TemplateNameTagId = "Template_Name";
        /// <summary>
        /// The name of the tag for the document owner. Uses the standard tag name that is used by the underlying Pipeline
        /// </summary>
        private const string CreatorNameTagId = "DAV:creator-displayname";
        /// <summary>
        /// The name of the tag for the last modified date. Uses the standard tag name that is used by the underlying Pipeline
        /// </summary>
        public const string LastModifiedDateTagId = "DAV:getlastmodified";

        readonly IPluginApi pluginApi;
        readonly MatterManagerSettingsViewModel settings;
        /// <summary>
        /// Scope of the My Matters search: only folders under this root are returned.
        /// </summary>
        readonly ItemDescriptor SearchRoot = new ItemDescriptor("/Contents/", true);
        /// <summary>
        /// Read once in the constructor and used as the value of the creator condition, so the list
        /// only shows matters whose creator display name equals this user name.
        /// </summary>
        readonly string CurrentUserName;

        /// <summary>
        /// Maps each template marked with the matter tag to its default tag values; filled by
        /// UpdateNewMatterTab. The NewMatterType setter indexes it directly, so any non-null value
        /// assigned there must be one of its keys.
        /// </summary>
        Dictionary<NamedDescriptor, ObservableCollection<TagValue>> matterTypesTags;
        /// <summary>
        /// Resolved by InitializeTags from allTags with FirstOrDefault, so each stays null if the
        /// repository has no tag with the matching id.
        /// </summary>
        Tag MatterManagerTag, CreatorNameTag, TemplateNameTag, LastModifiedDateTag;

        public bool IsProgressBusy
        {
            get { return isProgressBusy; }
            set { isProgressBusy = value; OnPropertyChanged(); }
        }
        private bool isProgressBusy;

        public string ProgressStatus
        {
            get { return progressStatus; }
            set { progressStatus = value; OnPropertyChanged(); }
        }
        private string progressStatus;

        public int SelectedTabIndex
        {
            get { return selectedTabIndex; }
            set
            {
                selectedTabIndex = value;
                OnPropertyChanged();
                // The new-matter tab loads lazily. The flag is only set at the end of
                // UpdateNewMatterTab, which runs only when selectedFolder is not null, so without
                // a parent folder every switch to tab 1 runs the handler again. Setting the index
                // to 0 never triggers anything.
                if (selectedTabIndex == 1 && !newMatterTabInitizalized)
                {
                    NewMatterTabInitialization?.Invoke(this, null);
                }
            }
        }
        private int selectedTabIndex;
        private List<Tag> allTags;
        public bool IsAddTabEnabled
        {
            get { return isAddTabEnabled; }
            set { isAddTabEnabled = value; OnPropertyChanged(); }
        }
        private bool isAddTabEnabled;

        public string SelectedFolderName
        {
            get { return selectedFolder?.Name; }
        }
        private NamedDescriptor selectedFolder;

        public string NewMatterName
        {
            get { return newMatterName; }
            set { newMatterName = value; OnPropertyChanged(); ValidateNewMatterForm(); }
        }
        private string newMatterName = string.Empty;

        public string FirstLevelLabel
        {
            get { return firstLevelLabel; }
            set { firstLevelLabel = value; OnPropertyChanged(); }
        }
        private string firstLevelLabel;
        public NamedDescriptor FirstLevelFolder
        {
            get { return firstLevelFolder; }
            set
            {
                // Compares paths rather than references, so assigning another descriptor for the
                // same folder does not reload the second-level list. Validation still runs on
                // every assignment.
                if (firstLevelFolder?.Path != value?.Path)
                {
                    firstLevelFolder = value;
                    OnPropertyChanged();
                    // Second-level choices are the folder children of the chosen first-level
                    // folder, fetched synchronously on the calling thread; clearing the first
                    // level clears this list.
                    SecondLevelFolders = firstLevelFolder==null? null : 
                        pluginApi.GetChildren(firstLevelFolder).Where(x=>x.IsFolder).ToList();
                }
                ValidateNewMatterForm();
            }
        }
        private NamedDescriptor firstLevelFolder;
        public List<NamedDescriptor> FirstLevelFolders
        {
            get { return firstLevelFolders; }
            set { firstLevelFolders = value; OnPropertyChanged(); }
        }
        private List<NamedDescriptor> firstLevelFolders;

        public string SecondLevelLabel
        {
            get { return secondLevelLabel; }
            set { secondLevelLabel = value; OnPropertyChanged(); }
        }
        private string secondLevelLabel;
        public NamedDescriptor SecondLevelFolder
        {
            get { return secondLevelFolder; }
            set { secondLevelFolder = value; OnPropertyChanged(); ValidateNewMatterForm(); }
        }
        private NamedDescriptor secondLevelFolder;

        public List<NamedDescriptor> SecondLevelFolders
        {
            get { return secondLevelFolders; }
            set { secondLevelFolders = value; OnPropertyChanged(); }
        }
        private List<NamedDescriptor> secondLevelFolders;

        public Visibility SecondLevelVisibility
        {
            get { return secondLevelVisibility; }
            set { secondLevelVisibility = value; OnPropertyChanged(); }
        }
        private Visibility secondLevelVisibility;

        /// <summary>
        /// Contains the <see cref="NamedDescriptor"/> that is one of the types of settings. This is an object in the repository
        /// that is a Setting Category and it identifies a template for the content of that setting/folder in the Repository
        /// </summary>
        public NamedDescriptor NewMatterType
        {
            get { return newMatterType; }
            set
            {
                newMatterType = value;
                OnPropertyChanged();
                // Copies every TagValue from the template defaults, so edits made in the form
                // never change matterTypesTags. Choosing the same type again therefore starts from
                // the template values.
                NewMatterKeyData = newMatterType == null? null :
                    new ObservableCollection<TagValue>(matterTypesTags[value].Select(x => new TagValue(x.Tag, x.Value)));
                ValidateNewMatterForm();
            }
        }
        private NamedDescriptor newMatterType;
        
        public List<NamedDescriptor> MatterTypes
        {
            get { return matterTypes; }
            set { matterTypes = value; OnPropertyChanged(); }
        }
        private List<NamedDescriptor> matterTypes;

        public ObservableCollection<TagValue> NewMatterKeyData
        {
            get { return newMatterKeyData; }
            set { newMatterKeyData = value; OnPropertyChanged(); }
        }
        private ObservableCollection<TagValue> newMatterKeyData;

        public bool CanCreateNewMatter
        {
            get { return canCreateNewMatter; }
            set { canCreateNewMatter = value; OnPropertyChanged(); }
        }
        private bool canCreateNewMatter;

        public ICommand CreateNewMatter { get; set; }
        public Matter SelectedMatter
        {
            get { return selectedMatter; }
            set
            {
                selectedMatter = value;
                OnPropertyChanged();
                // Shares the matter's own Tags collection instead of a copy, so edits in the
                // key-data editor change the Matter object held in MattersList directly.
                SelectedMatterKeyData = selectedMatter?.Tags;
                SelectedMatterName = selectedMatter?.Name;
                SelectedMatterType = selectedMatter?.Type;
            }
        }
        private Matter selectedMatter;

        public List<Matter> MattersList
        {
            get { return mattersList; }
            set { mattersList = value; OnPropertyChanged(); }
        }
        private List<Matter> mattersList;

        public string SelectedMatterName
        {
            get { return selectedMatterName; }
            set { selectedMatterName = value; OnPropertyChanged(); }
        }
        private string selectedMatterName;
        public string SelectedMatterType
        {
            get { return selectedMatterType; }
            set { selectedMatterType = value; OnPropertyChanged(); }
        }
        private string selectedMatterType;

        public ObservableCollection<TagValue> SelectedMatterKeyData
        {
            get { return selectedMatterKeyData; }
            set { selectedMatterKeyData = value; OnPropertyChanged(); }
        }
        private ObservableCollection<TagValue> selectedMatterKeyData;

        public ICommand SaveChanges { get; set; }
        public ICommand ShowSelectedMatter { get; set; }

        bool newMatterTabInitizalized;

        public MatterManagerPanelViewModel(IPluginApi pluginApi, MatterManagerSettingsViewModel settings)
        {
            this.pluginApi = pluginApi;
            this.settings = settings;
            // The new folder is created inside the second-level folder when one is chosen,
            // otherwise inside the first-level folder. Template creation runs off the UI thread,
            // and the tags are written afterwards.
            CreateNewMatter = new Command(async args => 
            {
                this.IsProgressBusy = true;
                ProgressStatus = "Creating new matter";
                var result = await Task.Run(() => pluginApi.CreateFolderFromTemplate(SecondLevelFolder ?? FirstLevelFolder, NewMatterName, NewMatterType));
                if (result.Success)
                {
                    var matterDescriptor = new ItemDescriptor(result.FilePath, true);
                    // The marker tag gets an empty value. Its presence alone is what
                    // UpdateMyMattersTab matches, through the Contains-empty-string condition and
                    // the ContainsKey check. Dictionary.Add throws on a duplicate key. It stays
                    // safe here because UpdateNewMatterTab removes both the marker and the name
                    // tag from the template key data.
                    var tags =  new Dictionary<string, object> { { MatterManagerTagId, string.Empty }, { MatterNameTagId, NewMatterName } };
                    if (NewMatterKeyData != null)
                    {
                        // Only values the user edited are sent, because the folder created from
                        // the template already carries the template's defaults.
                        foreach (var tagValue in NewMatterKeyData.Where(x => x.IsValueChanged))
                        {
                            tags.Add(tagValue.Tag.Id, tagValue.Value);
                        }
                    }

                    pluginApi.SetTags(matterDescriptor, tags);
                    // Must follow building the tags dictionary. Clearing resets NewMatterName and
                    // sets NewMatterType to null, which in turn nulls NewMatterKeyData.
                    ClearNewMatterFields();
                    ProgressStatus = "Matter created. Refreshing Matters List";
                    await UpdateMyMattersTab();
                    SelectedTabIndex = 0;
                    // Re-selects the new matter by matching its path in the refreshed list. If the
                    // search does not return it, the selection becomes null and the detail fields
                    // are emptied.
                    SelectedMatter = MattersList.FirstOrDefault(x => x.Descriptor.Path == result.FilePath);
                }
                else
                {
                    // Reached when CreateFolderFromTemplate reports failure; the form keeps its
                    // values so the user can retry.
                    pluginApi.ShowMessage("Matter Manager Error", $"Error creating matter '{NewMatterName}': { result.ErrorMessage}");
                }
                IsProgressBusy = false;
                ProgressStatus = null;
            });
            SaveChanges = new Command(args =>
            {
                if (SelectedMatter != null)
                {
                    IsProgressBusy = true;
                    // The name tag is always written, even when unchanged, while key data is
                    // limited to edited values. It runs synchronously on the calling thread.
                    var tags = new Dictionary<string, object>() {{MatterNameTagId, SelectedMatterName}};
                    if (SelectedMatterKeyData?.Any()==true)
                    {
                        foreach (var tagValue in SelectedMatterKeyData.Where(x=>x.IsValueChanged))
                        {
                            tags.Add(tagValue.Tag.Id, tagValue.Value);
                        }
                    }

                    pluginApi.SetTags(SelectedMatter.Descriptor, tags);
                    pluginApi.ShowMessage("Matter Manager", $"Matter '{SelectedMatterName}' was successfully saved");
                    IsProgressBusy = false;
                }
            });
            ShowSelectedMatter = new Command(args =>
            {
                if (SelectedMatter != null)
                {
                    // Navigates the host to the matter folder before collapsing the plugin panel.
                    pluginApi.BrowseItem(SelectedMatter.Descriptor, false);
                    pluginApi.ClosePluginExpander();
                }
            });
            NewMatterTabInitialization += async (sender, args) =>
            {
                IsProgressBusy = true;
                if (selectedFolder != null)
                {
                    await UpdateNewMatterTab();
                }
                // Labels and second-level visibility are reapplied on every run of this handler,
                // even when no parent folder exists and the lists stay empty.
                FirstLevelLabel = settings.FirstLevelLabel ?? "<Choice>";
                SecondLevelLabel = settings.SecondLevelLabel;
                SecondLevelVisibility = settings.ListTwoLevelsBeneath ? Visibility.Visible : Visibility.Collapsed;
                IsProgressBusy = false;
            };
            MyMattersTabInitialization += async (sender, args) =>
            {
                IsProgressBusy = true;
                // Tags must load before the search, since the criteria use the resolved Tag fields
                // and the filtering uses allTags.
                await InitializeTags();
                await UpdateMyMattersTab();
                // MattersList is already sorted newest first, so this picks its first element; an
                // empty list yields null.
                SelectedMatter = MattersList.OrderByDescending(x => x.LastModifiedDate).FirstOrDefault();
                IsProgressBusy = false;
                if (MattersList?.Count == 0)
                {
                    // With no matters, the panel switches to the new-matter tab, which also fires
                    // its lazy initialization.
                    SelectedTabIndex = 1;
                }
            };
            if (settings.CreateInSelectedFolder)
            {
                var selectedFolders = this.pluginApi.SelectedItems();
                // The parent folder is only taken from the host selection when exactly one item is
                // selected and it is a folder; otherwise the add tab stays disabled.
                selectedFolder = selectedFolders != null && selectedFolders.Count == 1 && selectedFolders[0].IsFolder ? selectedFolders[0] : null;
            }
            else if (!string.IsNullOrEmpty(settings.OriginFolderPath))
            {
                // The display name is the last path segment, for example "/Contents/Clients" gives
                // "Clients".
                selectedFolder = new NamedDescriptor(
                    settings.OriginFolderPath,
                    new System.IO.DirectoryInfo(settings.OriginFolderPath).Name,
                    true);
            }
            CurrentUserName = this.pluginApi.UserName();
            IsAddTabEnabled = selectedFolder != null;
            // Raised last because the search needs CurrentUserName. The async handler runs
            // synchronously only up to its first await, so the constructor returns before the list
            // is loaded.
            MyMattersTabInitialization?.Invoke(this, null);
        }

        /// <summary>
        /// Fetches the full tag list off the UI thread and resolves the four well-known tags by
        /// exact id match.
        /// </summary>
        async Task InitializeTags()
        {
            allTags = await Task.Run(()=>pluginApi.AllTags());
            MatterManagerTag = allTags.FirstOrDefault(x => x.Id == MatterManagerTagId);
            CreatorNameTag = allTags.FirstOrDefault(x => x.Id == CreatorNameTagId);
            TemplateNameTag = allTags.FirstOrDefault(x => x.Id == TemplateNameTagId);
            LastModifiedDateTag = allTags.FirstOrDefault(x => x.Id == LastModifiedDateTagId);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private event EventHandler NewMatterTabInitialization;
        private async Task UpdateNewMatterTab()
        {
            // Resets the form first, so a previous selection or type cannot point into a
            // matterTypesTags dictionary that is about to be replaced.
            ClearNewMatterFields();
            if (allTags == null)
            {
                await InitializeTags();
            }
            await Task.Run(async () =>
            {
                FirstLevelFolders = pluginApi.GetChildren(selectedFolder).Where(x => x.IsFolder).ToList();
                matterTypesTags = new Dictionary<NamedDescriptor, ObservableCollection<TagValue>>();
                var allTemplates = pluginApi.AllTemplates();
                var templatesTags = new Dictionary<NamedDescriptor, Dictionary<string, object>>();
                // Fetches every template's tags in parallel. The lock is needed because Dictionary
                // is not safe for concurrent Add calls from these tasks.
                await Task.WhenAll(allTemplates.Select(x => Task.Run(() =>
                {
                    var templateTags = pluginApi.TemplateTags(x);
                    lock (templatesTags)
                    {
                        templatesTags.Add(x, templateTags);
                    }
                })));
                foreach (var template in templatesTags)
                {
                    // Only templates that carry the marker tag become matter types; other
                    // templates are skipped entirely.
                    if (template.Value.ContainsKey(MatterManagerTagId))
                    {
                        matterTypesTags.Add(template.Key, new ObservableCollection<TagValue>());
                        foreach (var tagValue in template.Value)
                        {
                            // Drops the name and marker tags, and any tag id not found in allTags,
                            // since a TagValue needs a Tag object. For example, template tags
                            // {matter_manager, matter_name, client_code = "A-1", foo} with foo
                            // unknown keep only client_code.
                            if (tagValue.Key != MatterNameTagId &&
                                tagValue.Key != MatterManagerTagId &&
                                allTags.FirstOrDefault(x => x.Id == tagValue.Key) != null)
                            {
                                matterTypesTags[template.Key].Add(new TagValue(allTags.FirstOrDefault(x => x.Id == tagValue.Key), tagValue.Value));
                            }
                        }
                    }
                }
            });
            // Published after the background work completes; only then is the tab marked as
            // initialized.
            MatterTypes = matterTypesTags.Keys.ToList();
            newMatterTabInitizalized = true;
        }

        private void ValidateNewMatterForm()
        { 
            // With two levels enabled, a second-level folder is required; with them disabled, it
            // must be null. For example, ListTwoLevelsBeneath false, a first-level folder, a type
            // and the name "X" make creation possible.
            CanCreateNewMatter = FirstLevelFolder != null && 
                                 ((settings.ListTwoLevelsBeneath ? SecondLevelFolder != null : SecondLevelFolder == null)) &&
                                 NewMatterType != null &&
                                 !string.IsNullOrEmpty(NewMatterName);
        }

        private void ClearNewMatterFields()
        {
            // Each of these setters re-runs validation, and FirstLevelFolder set to null also
            // clears SecondLevelFolders when a folder was chosen. CanCreateNewMatter is forced
            // false at the end regardless.
            NewMatterName = string.Empty;
            NewMatterType = null;
            FirstLevelFolder = null;
            SecondLevelFolder = null;
            validationErrors.Clear();
            CanCreateNewMatter = false;
        }

        async Task UpdateMyMattersTab()
        {
            var matters = await Task.Run(() =>
            {
                // Finds folders created by the current user that have the marker tag with any
                // value. It also requests the template name and last-modified date as columns, so
                // they come back with each result.
                var searchResults = pluginApi.RunSearch(
                    new SearchCriteria
                    {
                        Columns = new List<Tag>{ TemplateNameTag, LastModifiedDateTag },
                        Conditions = new List<ISearchCondition>
                        {
                            new UserSearchCondition{Tag = CreatorNameTag, Value = CurrentUserName},
                            new StringSearchCondition{Tag = MatterManagerTag, Operator = StringSearchOperator.Contains, Value = string.Empty}
                        },
                        ObjectType = SearchedObjectType.Folders, Scope = SearchRoot,
                        Type = SearchType.All
                    });
                var returnList = new List<Matter>();
                if (searchResults?.Items != null)
                {
                    // Fetches tags for all results in one call and keys them by path, because
                    // results are later matched by path rather than by descriptor.
                    var itemTags = pluginApi.GetItemsTags(searchResults.Items.Select(x => x.Item).ToList<ItemDescriptor>())
                        .ToDictionary(x => x.Key.Path, y => y.Value);
                    foreach (var item in searchResults.Items)
                    {
                        if (itemTags.ContainsKey(item.Item.Path))
                        {
                            var cachedTags = itemTags[item.Item.Path];
                            // Re-checks the marker on the fetched tags; results without tag data
                            // or without the marker are skipped.
                            if (cachedTags.ContainsKey(MatterManagerTagId))
                            {
                                var newMatter =new Matter
                                {
                                    Descriptor = item.Item,
                                    Tags = new ObservableCollection<TagValue>(),
                                    Type = (item.ColumnValues[TemplateNameTagId]) as string,
                                    LastModifiedDate = (DateTime?)(item.ColumnValues[LastModifiedDateTagId])
                                };
                                foreach (var tagValue in cachedTags)
                                {
                                    if (tagValue.Key != MatterManagerTagId)
                                    {
                                        if (tagValue.Key == MatterNameTagId)
                                        {
                                            // The matter name comes from the name tag. Other tags
                                            // known to allTags become editable key data, and
                                            // unknown ids are dropped.
                                            newMatter.Name = tagValue.Value?.ToString();
                                        }
                                        else if (allTags.FirstOrDefault(x => x.Id == tagValue.Key) != null)
                                        {
                                            newMatter.Tags.Add(
                                                new TagValue(allTags.FirstOrDefault(x => x.Id == tagValue.Key), tagValue.Value));
                                        }
                                    }
                                }

                                returnList.Add(newMatter);
                            }
                        }
                    }
                }

                return returnList;
            });
            // Sorted newest first; matters with a null date go last, because the default comparer
            // for nullable values ranks null below any date.
            MattersList = matters.OrderByDescending(x => x.LastModifiedDate).ToList();
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // Returns null for a null or empty property name or one with no recorded errors.
            return !string.IsNullOrEmpty(propertyName) 
                   && validationErrors.ContainsKey(propertyName) 
                ? validationErrors[propertyName] : null;
        }
        protected readonly Dictionary<string, ICollection<string>> validationErrors = new Dictionary<string, ICollection<string>>();
        public bool HasErrors
        {
            get
            {
                // True while any property has an entry, even an empty collection.
                return validationErrors.Any(); //any rule invalidates
            }
        }
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        protected void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raised once, at the end of the constructor.
        /// </summary>
        private event EventHandler MyMattersTabInitialization;
    }
}

/*
 * Builds a sorted tree of tags and tag groups for a dialog, limited by the kind of action, and
 * reports the chosen tag ids through parameters.AddCallback. The constructor starts loading on a
 * background task. LoadTags fetches tags and groups from the tags service, keeps those allowed for
 * the action, builds allTags from the top level down, and publishes it as Tags. allTags always
 * holds the full tree. Tags holds either that tree or a flat list of tags matching the filter
 * text.
 */
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Models.Tags;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Tags;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class AddTagsViewModel
        : BaseDialogViewModel
    {
        /// <summary>
        /// Ids of tags the user must keep; matching tags get NotRequired set to false.
        /// </summary>
        private readonly List<string> requiredTagIds;
        /// <summary>
        /// Ids of tags already applied; matching tags start selected.
        /// </summary>
        private readonly List<string> existingTagIds;
        /// <summary>
        /// Tags and groups allowed for the current action. LoadEnabledTags sets them before
        /// AddGroup reads them.
        /// </summary>
        private List<ITag> enabledTags;
        private List<ITagGroup> enabledGroups;
        private readonly ITagsService tagsService;
        private ObservableCollection<SelectableTag> tags;
        /// <summary>
        /// The full tree, kept apart from Tags so filtering can rebuild Tags and Save can read
        /// selections outside the current filter. It is null until loading finishes.
        /// </summary>
        private List<SelectableTag> allTags;
        private string filterText;

        public string Title { get; private set; }

        public ObservableCollection<SelectableTag> Tags
        {
            get { return this.tags; }
            set
            {
                this.tags = value;
                OnNotifyPropertyChanged("Tags");
            }
        }

        public ICommand Cancel { get; }

        public ICommand Save { get; }

        public string FilterText
        {
            get
            {
                return this.filterText;
            }
            set
            {
                // Refiltering happens at once. While loading, Tags is still null, so FilterGroups
                // does nothing and LoadTags applies the text later.
                this.filterText = value;
                FilterGroups(value);
                OnNotifyPropertyChanged("FilterText");
            }
        }

        /// <summary>
        /// The title is set from the action type. Loading is started but not awaited, so Tags stays
        /// null until it completes, and its change notification is raised from the background task.
        /// </summary>
        public AddTagsViewModel(ITagsService tagsService, ICommandProvider commandProvider,
            IDialogsService dialogsService,
            AddTagsParameters parameters)
        {
            this.tagsService = tagsService;
            SetTitle(parameters.ActionType);
            this.requiredTagIds = parameters.RequiredTagIds;
            this.existingTagIds = parameters.ExistingTagIds;

            Cancel = commandProvider.CreateRelayCommand(
                _ =>
                {
                    dialogsService.CloseDialog(this);
                }
            );

            Save = commandProvider.CreateRelayCommand(
                _ =>
                {
                    // Until the tree is built, Save does nothing and the dialog stays open.
                    if (allTags == null)
                        return;
                    dialogsService.CloseDialog(this);
                    // The returned ids are read from the full tree, so tags hidden by the filter
                    // are included.
                    parameters.AddCallback(SelectedTagIds());
                }
            );

            Task.Run(async () =>
            {
                await LoadTags(parameters.ActionType);
            });
        }

        private async Task LoadTags(AddTagsActionType actionType)
        {
            await LoadEnabledTags(actionType);

            // The tree must be built only after LoadEnabledTags has filled enabledTags and
            // enabledGroups.
            allTags = FormTagsTree();
            Tags = new ObservableCollection<SelectableTag>(allTags);
            // A filter typed while loading was skipped by FilterGroups, so it is applied now.
            if (!string.IsNullOrEmpty(filterText))
                FilterGroups(filterText);
        }

        private async Task LoadEnabledTags(AddTagsActionType actionType)
        {
            var allTagsList = await tagsService.AllTags();
            List<ITagGroup> allGropus = await tagsService.AllGroups();
            // Both lists are fetched in full and then narrowed by the action type.
            enabledTags = TagsToAdd(allTagsList, actionType);
            enabledGroups = GroupsToAdd(allGropus, actionType);
        }

        /// <summary>
        /// Builds the tree by recursion starting at AddGroup's first id, then copies the result
        /// into a new list.
        /// </summary>
        private List<SelectableTag> FormTagsTree()
        {
            List<SelectableTag> tagsTree = new List<SelectableTag>();
            List<SelectableTag> tags = new List<SelectableTag>();

            AddGroup("", tags);

            tags.ForEach(t =>
            {
                tagsTree.Add(t);
            });

            return tagsTree;
        }

        /// <summary>
        /// Picks the tags for the action. AddMergeTags keeps only tags whose namespace is exactly
        /// "MERGE:". Any action not listed, such as AddDocumentTags, keeps editable tags.
        /// </summary>
        private List<ITag> TagsToAdd(List<ITag> allTagsList, AddTagsActionType actionType)
        {
            switch (actionType)
            {
                case AddTagsActionType.AddFolderColumns:
                    return allTagsList.Where(t => t.CanUseAsColumn).ToList();
                case AddTagsActionType.AddFolderTags:
                    return allTagsList.Where(t => t.CanUseForFolder).ToList();
                case AddTagsActionType.AddSearchConditions:
                    return allTagsList.Where(t => t.IsQueryable).ToList();
                case AddTagsActionType.AddMergeTags:
                    return allTagsList.Where(x => x.Descriptor.Namespace == "MERGE:").ToList();
                default:
                    return allTagsList.Where(t => t.IsEditable).ToList();
            }
        }

        /// <summary>
        /// Groups follow the same rules, with two differences: search conditions need IsViewable
        /// rather than IsQueryable, and AddMergeTags falls to the default, keeping editable groups.
        /// </summary>
        private List<ITagGroup> GroupsToAdd(List<ITagGroup> allGroups, AddTagsActionType actionType)
        {
            switch (actionType)
            {
                case AddTagsActionType.AddFolderColumns:
                    return allGroups.Where(t => t.CanUseAsColumn).ToList();
                case AddTagsActionType.AddFolderTags:
                    return allGroups.Where(t => t.CanUseForFolder).ToList();
                case AddTagsActionType.AddSearchConditions:
                    return allGroups.Where(t => t.IsViewable).ToList();
                default:
                    return allGroups.Where(t => t.IsEditable).ToList();
            }
        }

        /// <summary>
        /// Adds to tagsTree the tags and subgroups whose ParentGroupName equals groupId, and
        /// recurses into each subgroup using its Descriptor.Id. The entries of each level are then
        /// sorted together by DisplayName, ignoring case. For example, a tag "beta" and a group
        /// "Alpha" at one level give Alpha first.
        /// </summary>
        private void AddGroup(string groupId, List<SelectableTag> tagsTree)
        {
            var tags = enabledTags
                .Where(t => t.ParentGroupName == groupId)
                .ToList();

            tagsTree.AddRange(tags.Select(t => new SelectableTag
            {
                Name = t.Descriptor.Name,
                ToolTip = t.Tooltip,
                Namespace = t.Descriptor.Namespace,
                DisplayName = t.Descriptor.DisplayName,
                IsGroup = false,
                NotRequired = !requiredTagIds.Contains(t.Descriptor.Id),
                IsSelected = existingTagIds.Contains(t.Descriptor.Id)
            }));

            foreach (var tagGroup in enabledGroups
                .Where(g => g.ParentGroupName == groupId).ToList())
            {
                // A group entry takes its label from Descriptor.Name and gets no selection or
                // required state from the id lists.
                var childGroupTag = new SelectableTag
                {
                    DisplayName = tagGroup.Descriptor.Name,
                    IsGroup = true,
                    Children = new List<SelectableTag>()
                };

                AddGroup(tagGroup.Descriptor.Id, childGroupTag.Children);

                // A subgroup that ends up with no entries is dropped, so empty branches never
                // appear, even when the group itself is enabled.
                if (childGroupTag.Children.Any())
                    tagsTree.Add(childGroupTag);
            }

            tagsTree.Sort((a, b) => string.Compare(
                        a.DisplayName,
                        b.DisplayName,
                        System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Gathers ids of selected tags in the full tree, including nested groups, so the current
        /// state of tags hidden by the filter is used.
        /// </summary>
        private List<string> SelectedTagIds()
        {
            var selectedTagIds = new List<string>();

            // Top-level selected tags come first; each group's selections follow in tree order,
            // depth first.
            selectedTagIds.AddRange(
                allTags.Where(t => t.IsSelected && !t.IsGroup).Select(t => t.Id));

            allTags.Where(t => t.IsGroup && t.Children.Any())
                .ToList().ForEach(g => SetAllChildSelectedTags(g, selectedTagIds));

            return selectedTagIds;
        }

        /// <summary>
        /// Appends the selected non-group children of one group, then recurses into child groups
        /// that have children.
        /// </summary>
        private void SetAllChildSelectedTags(
            SelectableTag tagGroup, List<string> selectedTagIds)
        {
            selectedTagIds.AddRange(
                tagGroup.Children.Where(t => t.IsSelected && !t.IsGroup).Select(t => t.Id));

            tagGroup.Children.Where(c => c.IsGroup && c.Children.Any())
                .ToList().ForEach(g => SetAllChildSelectedTags(g, selectedTagIds));
        }

        /// <summary>
        /// Any action not checked here, such as AddMergeTags, leaves Title null.
        /// </summary>
        private void SetTitle(AddTagsActionType actionType)
        {
            if (actionType == AddTagsActionType.AddDocumentTags)
            {
                Title = CoreTerms.AddTag_Title_AddTags;
            }

            if (actionType == AddTagsActionType.AddFolderTags)
            {
                Title = CoreTerms.AddTag_Title_AddTagsForThisFolder;
            }

            if (actionType == AddTagsActionType.AddFolderColumns)
            {
                Title = CoreTerms.AddTag_Title_AddColumnsForThisFolder;
            }

            if (actionType == AddTagsActionType.AddDocumentTagsForFolder)
            {
                Title = CoreTerms.AddTag_Title_TagsRequesteOnCheckIn;
            }

            if (actionType == AddTagsActionType.AddSearchConditions)
            {
                Title = CoreTerms.AddTag_Title_AddSearchConditions;
            }
        }

        /// <summary>
        /// Each call replaces Tags with a new collection. Empty text restores the full tree; any
        /// other text gives a flat list of matching tags.
        /// </summary>
        private void FilterGroups(string filteringText)
        {
            if (Tags == null)
                return;
            if (string.IsNullOrEmpty(filteringText))
            {
                Tags = new ObservableCollection<SelectableTag>(
                    allTags);
                return;
            }

            // Suppose the text is "da", the top level holds a tag "Date", and a group "Meta" holds
            // "Data owner" and "Size". Tags becomes Date, Data owner, with no group entries.
            Tags = new ObservableCollection<SelectableTag>(
                    FilterTagsList(filteringText, allTags).ToList());
        }

        /// <summary>
        /// Groups are never matched by their own name; only the tags inside them are, by a
        /// case-insensitive invariant-culture prefix test. The yielded items are the same objects
        /// as in allTags, so selecting a filtered tag also marks it in the full tree.
        /// </summary>
        private IEnumerable<SelectableTag> FilterTagsList(string filteringText, List<SelectableTag> tagsList)
        {
            if (tagsList != null)
            {
                foreach (var tag in tagsList)
                {
                    if (tag.IsGroup)
                    {
                        foreach (var groupTag in FilterTagsList(filteringText, tag.Children))
                        {
                            yield return groupTag;
                        }
                    }
                    else
                    {
                        if (tag.DisplayName.StartsWith(filteringText, System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            yield return tag;
                        }
                    }
                }
            }
        }
    }
}

/*
 * Runs the tag manager dialog. It loads the tag tree from the tags admin service and turns it into
 * client tree items. It then builds either a hierarchical tree under one root or, while filter
 * text is set, a flat list of matching tags. Selection, protected-tag visibility and filter
 * changes rebuild the displayed tree from the cached result held in GroupResult. Clicks are routed
 * to the embedded tag or tag-group editors, which receive the selected item, its parent group and
 * Id-to-name maps. After the first load, any TagGroupChangeRequested message reloads the tree and
 * restores the expansion and selection state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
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
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Administration;
using BrasaRio.Services.Models.Administration.Tags;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class TagManagerViewModel : BaseDialogViewModel
    {
        /// <summary>
        /// Maps each group Id to its DisplayName across the whole loaded tree. LoadIds refills it
        /// and the same instance is handed to EditTagGroupControl.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> TagGroupDescriptorNames;

        /// <summary>
        /// Maps each tag Id to its DisplayName across the whole loaded tree. The same instance is
        /// handed to EditTagControl.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> TagDescriptorNames;

        /// <summary>
        /// Property for the TagsView.SaveCommand button title. 
        /// Uses to change this title for different operations: Save / Save New / Add &amp; close.
        /// </summary>
        public string SaveButtonTitle
        {
            get { return saveButtonTitle; }
            set 
            {
                saveButtonTitle = value;
                OnNotifyPropertyChanged("SaveButtonTitle");
            }
        }

        /// <summary>
        /// Filter text in effect at the previous ChangeSelection call. Comparing it with FilterText
        /// decides whether FoundByName stays set.
        /// </summary>
        private string previousFilterText = "";

        /// <summary>
        /// Set by AddNewTag and cleared by the next LoadGroups. While it is true, a reload skips
        /// state copying and instead selects the tag held in EditTagControl.SelectedTag.
        /// </summary>
        private bool newTagSelected = false;
        public bool NewTagSelected
        {
            get { return newTagSelected; }
            set
            {
                newTagSelected = value;
                OnNotifyPropertyChanged("NewTagSelected");
            }
        }

        private bool newTagGroupSelected = false;

        public bool NewTagGroupSelected
        {
            get { return newTagGroupSelected; }
            set
            {
                newTagGroupSelected = value;
                OnNotifyPropertyChanged("NewTagGroupSelected");
            }
        }

        /// <summary>
        /// Property for filtering text.
        /// </summary>
        private string filterText = "";
        /// <summary>
        /// The setter rebuilds TagTree synchronously from GroupResult before raising the change, so
        /// the view always receives the already filtered tree.
        /// </summary>
        public string FilterText
        {
            get { return filterText; }
            set
            {
                filterText = value;
                this.FilterGroups(value);
                OnNotifyPropertyChanged("FilterText");
            }
        }

        private bool isTagGroupSelected = false;
        /// <summary>
        /// Also raises change notifications for both editor properties, so bindings that depend on
        /// which editor is active re-evaluate.
        /// </summary>
        public bool IsTagGroupSelected
        {
            get { return isTagGroupSelected; }
            set
            {
                isTagGroupSelected = value;
                OnNotifyPropertyChanged("EditTagControl");
                OnNotifyPropertyChanged("EditTagGroupControl");
                OnNotifyPropertyChanged("IsTagGroupSelected");
            }
        }

        private bool isTagSelected = false;
        public bool IsTagSelected
        {
            get { return isTagSelected; }
            set
            {
                isTagSelected = value;
                OnNotifyPropertyChanged("EditTagControl");
                OnNotifyPropertyChanged("EditTagGroupControl");
                OnNotifyPropertyChanged("IsTagSelected");
            }
        }

        private object selectedItem;

        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                OnNotifyPropertyChanged("SelectedItem");
            }
        }

        private bool isSelected;

        /// <summary>
        /// Notifies only on a real change. When set to true it points SelectedItem at this view
        /// model itself.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    OnNotifyPropertyChanged("IsSelected");

                    if (isSelected)
                    {
                        SelectedItem = this;
                    }
                }
            }
        }

        /// <summary>
        /// Property for showing a protected tag.
        /// </summary>
        private bool isShowProtectedTags = false;
        /// <summary>
        /// Rebuilds the tree with the current filter so protected items appear or disappear
        /// immediately.
        /// </summary>
        public bool IsShowProtectedTags
        {
            get { return isShowProtectedTags; }
            set
            {
                isShowProtectedTags = value;
                this.TagTree = FilterMappedGroups(GroupResult, FilterText);
                OnNotifyPropertyChanged("IsShowProtectedTags");
            }
        }

        public EditTagGroupViewModel EditTagGroupControl { get; set; }
        public EditTagViewModel EditTagControl { get; set; }
        private readonly ITagsAdminService tagService;
        public const string HelpNamespace = "TagManager";

        /// <summary>
        /// Item whose TagDescriptor.Name is matched during a rebuild to mark the same-named item
        /// selected and expand its ancestors. A null value matches nothing.
        /// </summary>
        private TagTreeBaseItem currentSelection = null;


        public ICommand Cancel { get; }
        public ICommand ChangeCurrentSelection { get; }
        public ICommand AddTag { get; }
        public ICommand AddTagGroup { get; }
        public ICommand ClearSearch { get; set; }

        /// <summary>
        /// Parent group passed to the editors when a new tag or group is added. It is null when the
        /// root or an Id-less group was last selected.
        /// </summary>
        private string currentParentGroup = null;

        private string saveButtonTitle;

        /// <summary>
        /// Full, unfiltered client tree from the last load. Every rebuild and LoadIds read from it.
        /// </summary>
        private List<TagTreeBaseItem> GroupResult { get; set; }

        private ObservableCollection<TagTreeBaseItem> tagTree;
        public ObservableCollection<TagTreeBaseItem> TagTree
        {
            get { return tagTree; }
            set
            {
                tagTree = value;
                OnNotifyPropertyChanged("TagTree");
            }
        }

        /// <summary>
        /// Creates the commands, selects the group editor by default and starts the first load
        /// without waiting for it. TagTree stays null until that load finishes.
        /// </summary>
        public TagManagerViewModel(ICommandProvider commandProvider,
                                   IDialogsService dialogsService,
                                   EditTagViewModel editTagControl,
                                   EditTagGroupViewModel editTagGroupControl,
                                   ITagsAdminService tagService,
                                   IMessageHub messageHub,
                                   HelpHelper helpHelper)
        {
            this.tagService = tagService;
            EditTagGroupControl = editTagGroupControl;
            EditTagControl = editTagControl;
            IsTagSelected = false;
            Cancel = commandProvider.CreateRelayCommand(p => dialogsService.CloseDialog(this));

            ChangeCurrentSelection = commandProvider.CreateRelayCommand(ChangeSelection);

            AddTag = commandProvider.CreateRelayCommand(a => AddNewTag());

            AddTagGroup = commandProvider.CreateRelayCommand(a => AddNewTagGroup());

            HelpLink = helpHelper.GetHelpLink(HelpNamespace);

            this.IsTagSelected = false;
            IsTagGroupSelected = true;
            EditTagGroupControl.IsNotNullId = true;
          
            // The load is started on a worker task and not awaited, so the constructor returns
            // before any data exists.
            Task.Run(async () => { await LoadGroups(); });

            // Every TagGroupChangeRequested message triggers a full reload. The subscription is
            // registered for disposal together with the dialog.
            var disposable = messageHub
                .Messages<CommonChangeRequest>()
                .Where(m => m.Action == CommonAction.TagGroupChangeRequested)
                .Subscribe(async _ => { await LoadGroups(); });
            this.RegisterForDispose(disposable);
        }

        /// <summary>
        /// Switches to the tag editor in "new" mode under the current parent group. The
        /// NewTagSelected flag tells the next LoadGroups to select the created tag instead of
        /// copying the old tree state.
        /// </summary>
        private void AddNewTag()
        {
            IsTagSelected = true;
            IsTagGroupSelected = false;
            NewTagSelected = true;
            EditTagControl.ParentGroup = this.currentParentGroup;
            EditTagControl.NewTagSelected = true;
            EditTagControl.TagDescriptorNames = TagDescriptorNames;
            this.EditTagControl.FoundByName = false;
            OnNotifyPropertyChanged("EditTagControl");
            OnNotifyPropertyChanged("EditTagGroupControl");
            OnNotifyPropertyChanged("AddNewTag");
        }

        /// <summary>
        /// Same as AddNewTag for groups, except that the group editor receives an empty string
        /// rather than null when no parent group is set.
        /// </summary>
        private void AddNewTagGroup()
        {
            IsTagSelected = false;
            IsTagGroupSelected = true;
            NewTagGroupSelected = true;
            EditTagGroupControl.ParentGroup = this.currentParentGroup ?? string.Empty;
            EditTagGroupControl.NewTagGroupSelected = true;
            EditTagGroupControl.TagGroupDescriptorNames = TagGroupDescriptorNames;
            this.EditTagGroupControl.FoundByName = false;
            OnNotifyPropertyChanged("EditTagControl");
            OnNotifyPropertyChanged("EditTagGroupControl");
            OnNotifyPropertyChanged("AddNewTagGroup");
        }

        /// <summary>
        /// Fetches the tree, remaps it, rebuilds TagTree and refreshes the Id maps. Each call
        /// replaces GroupResult completely.
        /// </summary>
        private async Task LoadGroups()
        {
            List<TagTreeItem> result = await tagService.List();
            GroupResult = result.Select(CreateTagItemView).ToList();
            // The state-preserving path runs only after the first load and when no add flow is
            // pending. The first load, and loads after an add, take the else branch.
            if (this.TagTree != null && !this.NewTagSelected && !this.NewTagGroupSelected)
            {
                // While filtering, the first item is a plain tag, so both casts yield null and
                // state copying is skipped. The filtered list is kept as built.
                TagRootItem oldRoot = TagTree.FirstOrDefault() as TagRootItem;
                TagTree = FilterMappedGroups(GroupResult, FilterText);
                TagRootItem newRoot = TagTree.FirstOrDefault() as TagRootItem;
                if (oldRoot != null && newRoot != null)
                {
                    // CompareTrees sets IsExpanded and IsSelected on the new root's children in
                    // place by position. The lists are copies, but they hold the same item
                    // objects, so the flags land on the new tree.
                    var newChildren = CompareTrees(oldRoot.Children.ToList(), newRoot.Children.ToList());
                    newRoot.Children = new ObservableCollection<TagTreeBaseItem>(newChildren);
                    TagTree = new ObservableCollection<TagTreeBaseItem>(new List<TagTreeBaseItem>() { newRoot });
                }
                OnNotifyPropertyChanged("TagTree");
            }
            else {
                // After an add, a placeholder holding only the saved item's descriptor becomes
                // currentSelection. FilterMappedGroups then marks the item with that name selected
                // and expands its ancestors.
                if (NewTagSelected)
                {
                        currentSelection = new TagTreeViewItem()
                        {
                            TagDescriptor = this.EditTagControl.SelectedTag?.TagDescriptor
                        };
                        NewTagSelected = false;
                }
                if (NewTagGroupSelected)
                {
                    currentSelection = new TagGroupTreeViewItem()
                    {
                        TagDescriptor = this.EditTagGroupControl.SelectedTagGroup?.TagDescriptor
                    };
                    NewTagGroupSelected = false;
                }
                this.TagTree = FilterMappedGroups(GroupResult, FilterText);
            }
               
            // The Id maps are built from the unfiltered result, so they cover protected and
            // filtered-out items too.
            LoadIds(GroupResult);
        }

        /// <summary>
        /// This method is used to map data class from server to data class that is used in client view
        /// </summary>
        /// <param name="tagTreeItem">data class from server</param>
        /// <returns>data class for client view</returns>
        /// <remarks>Recursive algorithm</remarks>
        public TagTreeBaseItem CreateTagItemView(TagTreeItem tagTreeItem)
        {
            if (tagTreeItem.IsGroup)
            {
                // Children stays null when the server item has none. Otherwise the lazy Select is
                // materialized by the ObservableCollection constructor, recursing through nested
                // groups.
                var children = tagTreeItem.Children?.Select(CreateTagItemView);
                return new TagGroupTreeViewItem()
                {
                    TagDescriptor = tagTreeItem.TagDescriptor,
                    Children = children == null ? null : new ObservableCollection<TagTreeBaseItem>(children),
                    IsProtected = tagTreeItem.IsProtected
                };
            }
            return new TagTreeViewItem()
            {
                TagDescriptor = tagTreeItem.TagDescriptor,
                IsProtected = tagTreeItem.IsProtected
            };

        }

        /// <summary>
        /// Walks the old and new sibling lists in step by index. An expanded old group expands the
        /// new item at the same index, and a selected old item selects it. The result is always the
        /// new list, mutated in place.
        /// </summary>
        private List<TagTreeBaseItem> CompareTrees(List<TagTreeBaseItem> oldTree, List<TagTreeBaseItem> newTree)
        {
            int i = 0;
            TagGroupTreeViewItem olgGroupItem = null;
            foreach (TagTreeBaseItem baseItem in oldTree)
            {
                if (baseItem != null && i < newTree.Count)
                {
                    // olgGroupItem is only reassigned by an expanded old group, so it keeps
                    // referring to the last such group across later iterations.
                    if (baseItem.IsGroup && baseItem.IsExpanded)
                    {
                        olgGroupItem = baseItem as TagGroupTreeViewItem;
                        newTree[i].IsExpanded = true;
                    }
                    if (baseItem.IsSelected)
                    {
                        newTree[i].IsSelected = true;
                    }
                    // A new group with null Children ends the whole walk at this index. Later
                    // siblings keep their default flags.
                    var newGroupItem = newTree[i] as TagGroupTreeViewItem;
                    if (newGroupItem != null && newGroupItem.Children == null)
                        return newTree;

                    // The recursion result is discarded because the nested call mutates the shared
                    // child items directly.
                    if (olgGroupItem?.Children != null)
                    {
                        var newGroup = newTree[i] as TagGroupTreeViewItem;
                        if (newGroup != null)
                            CompareTrees(olgGroupItem.Children.ToList(),
                                newGroup.Children.ToList());
                    }
                }
                i++;
            }
            return newTree;
        }


        /// <summary>
        /// Clears the existing dictionaries rather than replacing them. The editors hold these same
        /// instances, so they see the refreshed contents.
        /// </summary>
        private void LoadIds(List<TagTreeBaseItem> groups)
        {
            if (TagDescriptorNames == null)
                TagDescriptorNames = new Dictionary<string, string>();
            else
                TagDescriptorNames.Clear();
            if (TagGroupDescriptorNames == null)
                TagGroupDescriptorNames = new Dictionary<string, string>();
            else
                TagGroupDescriptorNames.Clear();
            groups.ForEach(AddDescriptorName);
        }

        /// <summary>
        /// Depth-first walk that files each item's Id under the group map or the tag map. Items
        /// with a null or empty Id are skipped, but their children are still visited. On a
        /// duplicate Id the first DisplayName wins.
        /// </summary>
        private void AddDescriptorName(TagTreeBaseItem item)
        {
            if (!string.IsNullOrEmpty(item.TagDescriptor.Id))
            {
                var dict = item.IsGroup ? TagGroupDescriptorNames : TagDescriptorNames;
                if (!dict.ContainsKey(item.TagDescriptor.Id))
                    dict.Add(item.TagDescriptor.Id, item.TagDescriptor.DisplayName);
            }
            if (item is TagGroupTreeViewItem group && group.Children != null)
            {
                foreach (TagTreeBaseItem child in group.Children)
                {
                    AddDescriptorName(child);
                }
            }
        }
              
        /// <summary>
        /// Builds the displayed collection from the cached tree. With filter text it returns a flat
        /// list of matching tags. Without it, it returns one root item holding copies of the
        /// hierarchy.
        /// </summary>
        private ObservableCollection<TagTreeBaseItem> FilterMappedGroups(List<TagTreeBaseItem> groups,
                                                                         string filteringText)
        {
            // Groups are never listed here. Each match is a new TagTreeViewItem with no parent,
            // collapsed and unselected, and protected tags are included only when
            // IsShowProtectedTags is true.
            if (!string.IsNullOrEmpty(filteringText))
            {
              ObservableCollection<TagTreeBaseItem> groupsAndTagsMap = new ObservableCollection<TagTreeBaseItem>();

                var list = this.FilterTagsList(filteringText, groups);

                foreach (var tag in list)
                {
                    if (this.IsShowProtectedTags || !tag.IsProtected)
                    {
                        groupsAndTagsMap.Add(new TagTreeViewItem()
                        {
                            TagDescriptor = tag.TagDescriptor,
                            IsExpanded = false,
                            IsProtected = tag.IsProtected
                        });
                    }
                }

                // Marks both editors as reached by name search while the flat list is shown.
                // ChangeSelection may clear it again.
                this.EditTagGroupControl.FoundByName = this.EditTagControl.FoundByName = true;

                return groupsAndTagsMap;
            }
            this.EditTagControl.FoundByName = false;
            this.EditTagGroupControl.FoundByName = false;
            ObservableCollection<TagTreeBaseItem> mappedGroups = new ObservableCollection<TagTreeBaseItem>();

            ObservableCollection<TagTreeBaseItem> groupsAndTags = new ObservableCollection<TagTreeBaseItem>();

            // Synthetic root titled with the localized "groups and tags" term. Top-level items are
            // parented to it, so ExpandParent can climb to it.
            TagRootItem groupsAndTagsRoot = new TagRootItem()
            {
                TagDescriptor = new TagDescriptor()
                {
                    Name = CoreTerms.TagManager_Name_GroupsAndTags,
                    DisplayName = CoreTerms.TagManager_Name_GroupsAndTags
                },
                Children = mappedGroups,
                IsExpanded = true,
                IsSelected = false,
                Parent = null
            };
            groupsAndTags.Add(groupsAndTagsRoot);
            groups.ForEach(g =>
            {
                if (g.IsGroup)
                {
                    TagGroupTreeViewItem item = new TagGroupTreeViewItem()
                    {
                        TagDescriptor = g.TagDescriptor,
                        IsProtected = g.IsProtected,
                        Parent = groupsAndTagsRoot,
                        IsSelected = g.TagDescriptor?.Name?.Equals(currentSelection?.TagDescriptor?.Name) ?? false
                    };
                    // Ancestors are expanded before the protection check, so a hidden protected
                    // item can still expand the root.
                    if (item.IsSelected)
                        ExpandParent(item.Parent);

                    // In this branch the filter text is empty, so the name check always passes.
                    // Only the protected rule decides whether an item is added.
                    if ((IsShowProtectedTags) || (!IsShowProtectedTags && !item.IsProtected))
                    {
                        if (string.IsNullOrEmpty(filteringText) || item.TagDescriptor.Name.ToUpper().Contains(filteringText.ToUpper()))
                        {
                            mappedGroups.Add(item);
                            FilterLoadGroupChildren((TagGroupTreeViewItem)g, item, filteringText);
                        }
                    }
                }

                else
                {
                    TagTreeViewItem item = new TagTreeViewItem()
                    {
                        TagDescriptor = g.TagDescriptor,
                        IsProtected = g.IsProtected,
                        Parent = groupsAndTagsRoot,
                        IsSelected = g.TagDescriptor?.Name?.Equals(currentSelection?.TagDescriptor?.Name) ?? false
                    };
                    if (item.IsSelected)
                        ExpandParent(item.Parent);
                    if ((IsShowProtectedTags) || (!IsShowProtectedTags && !item.IsProtected))
                    {
                        if (string.IsNullOrEmpty(filteringText) || item.TagDescriptor.Name.ToUpper().Contains(filteringText.ToUpper()))
                        {
                            mappedGroups.Add(item);
                        }
                    }
                }
            });

            return groupsAndTags;
        }

        /// <summary>
        /// Copies sourceGroup's children into groupItem recursively, applying the same selection,
        /// expansion and protection rules as the top level. It is only reached from the unfiltered
        /// path.
        /// </summary>
        private void FilterLoadGroupChildren(TagGroupTreeViewItem sourceGroup, TagGroupTreeViewItem groupItem, string filteringText)
        {
            if (groupItem.Children == null)
            {
                groupItem.Children = new ObservableCollection<TagTreeBaseItem>();
            }

            foreach (TagTreeBaseItem treeItem in sourceGroup.Children)
            {

                TagTreeBaseItem newItem;
                if (treeItem.IsGroup)
                {
                    newItem = new TagGroupTreeViewItem()
                    {
                        TagDescriptor = treeItem.TagDescriptor,
                        IsProtected = treeItem.IsProtected,
                        Parent = groupItem,
                        IsSelected = treeItem.TagDescriptor.Name?.Equals(currentSelection?.TagDescriptor?.Name) ?? false
                    };
                }

                else
                {
                    newItem = new TagTreeViewItem()
                    {
                        TagDescriptor = treeItem.TagDescriptor,
                        IsProtected = treeItem.IsProtected,
                        Parent = groupItem,
                        IsSelected = treeItem.TagDescriptor?.Name?.Equals(currentSelection?.TagDescriptor?.Name) ?? false
                    };
                }
                // A selected item expands its whole parent chain up to the root.
                if (newItem.IsSelected)
                {
                    ExpandParent(newItem.Parent);
                    newItem.IsSelected = true;
                }

                // A protected child, including a protected subgroup, is neither added nor
                // descended into unless protected items are shown.
                if (this.IsShowProtectedTags || (!this.IsShowProtectedTags && !newItem.IsProtected))
                {
                    if (string.IsNullOrEmpty(filteringText) || newItem.TagDescriptor.Name.ToUpper().Contains(filteringText.ToUpper()))
                    {
                        groupItem.Children.Add(newItem);
                    }
                    // Descends into the source subgroup so the copied subgroup gets its children.
                    // Their Parent links point to the copied group.
                    if (treeItem.IsGroup)
                    {
                        FilterLoadGroupChildren((TagGroupTreeViewItem)treeItem, (TagGroupTreeViewItem)newItem, filteringText);
                    }
                }
            }
        }
        /// <summary>
        /// Expands the given group and every ancestor through Parent, up to the item whose Parent
        /// is null.
        /// </summary>
        private void ExpandParent(TagGroupTreeViewItem groupItem)
        {
            groupItem.IsExpanded = true;
            if (groupItem.Parent != null)
            {
                ExpandParent(groupItem.Parent);
            }
        }

        /// <summary>
        /// Handles a click on a tree item. A tag loads its details into the tag editor. A group
        /// loads into the group editor, while the root and Id-less groups are treated as "no
        /// parent". Finally it records currentSelection and updates FoundByName. Being async void,
        /// callers do not wait for the service loads.
        /// </summary>
        private async void ChangeSelection(object treeItem)
        {
            // Writes the field directly, so no SelectedItem change notification is raised here.
            selectedItem = treeItem;

            if (treeItem is TagTreeViewItem tagItem)
            {
                EditTagControl.NewTagSelected = false;
                if (tagItem.TagDescriptor?.Id != null)
                {
                    // Items with a null Id are not loaded, so the editor keeps its previously
                    // selected tag.
                    this.EditTagControl.SelectedTag = await tagService.LoadTag(tagItem.TagDescriptor);
                }
                EditTagControl.TagDescriptorNames = TagDescriptorNames;
                IsTagSelected = true;
                IsTagGroupSelected = false;
                // Remembers the clicked tag's parent group so a following AddNewTag creates the
                // tag next to it.
                currentParentGroup = EditTagControl.SelectedTag?.ParentGroupName;
            }
            else if (treeItem is TagGroupTreeViewItem groupItem)
            {
                IsTagSelected = false;
                IsTagGroupSelected = true;
                EditTagGroupControl.NewTagGroupSelected = false;
                EditTagGroupControl.IsNotNullId = false;
          
                // The root has no Id of its own. Selecting it sets IsNotNullId and clears the
                // parent, so new groups go to the top level.
                if (treeItem is TagRootItem)
                {
                    currentParentGroup = null;
                    IsTagSelected = false;
                    IsTagGroupSelected = true;
                    EditTagGroupControl.IsNotNullId = true;
               }
                else if (groupItem.TagDescriptor?.Id != null)
                {
                    this.EditTagGroupControl.SelectedTagGroup = await tagService.LoadGroup(groupItem.TagDescriptor);
                    EditTagGroupControl.IsEmptyGroup = (groupItem.Children == null || groupItem.Children.Count == 0);
                }
                else
                {
                    EditTagGroupControl.IsNotNullId = true;
                }
     
                // For example, clicking a loaded group leaves IsNotNullId false, so its
                // InternalName becomes the parent for new items. Clicking the root or an Id-less
                // group gives null.
                currentParentGroup = EditTagGroupControl.IsNotNullId ? null : groupItem.TagDescriptor?.InternalName;
                EditTagGroupControl.TagGroupDescriptorNames = TagGroupDescriptorNames;
            }
            currentSelection = (TagTreeBaseItem) treeItem;
            // FoundByName is cleared when there is no filter, no selection, or the selected name
            // does not start with the filter (case-insensitive). For example, filter "ch" keeps
            // the flag for "Cheese" but clears it for "Rich".
            if (string.IsNullOrEmpty(FilterText) || currentSelection==null || !currentSelection.TagDescriptor.Name.ToLowerInvariant().StartsWith(FilterText.ToLowerInvariant()))
            {
                this.EditTagControl.FoundByName = false;
                EditTagGroupControl.FoundByName = false;
            }
            else if (this.previousFilterText == this.FilterText)
            {                           
                    // Picking another item without changing the filter also clears the flag. Only
                    // the first pick after a filter change keeps it.
                    this.EditTagControl.FoundByName = false;
                    EditTagGroupControl.FoundByName = false;
            }
            // Recorded after the check so the next selection compares against the filter used now.
            this.previousFilterText = this.FilterText;
            OnNotifyPropertyChanged("EditTagControl");
            OnNotifyPropertyChanged("EditTagGroupControl");
            OnNotifyPropertyChanged("ChangeSelection");
        }

        /// <summary>
        /// Used by the FilterText setter and always rebuilds from the cached GroupResult.
        /// </summary>
        private void FilterGroups(string filteringText)
        {
            TagTree = FilterMappedGroups(GroupResult, filteringText);
        }

        /// <summary>
        /// Lazily flattens the tree depth-first, yielding only tags whose Name starts with the
        /// filter text, ignoring case. Groups are descended into but never yielded, and a null list
        /// yields nothing. For example, "pr" matches "Price" but not "Supreme".
        /// </summary>
        private IEnumerable<TagTreeBaseItem> FilterTagsList(string filteringText, IEnumerable<TagTreeBaseItem> tagsList)
        {
            if (tagsList != null)
                foreach (var tagsListItem in tagsList)
                {
                    if (tagsListItem.IsGroup)
                        foreach (var innerTagsListItem in this.FilterTagsList(filteringText, ((TagGroupTreeViewItem)tagsListItem).Children))
                        {
                            yield return innerTagsListItem;
                        }
                    else
                        if (tagsListItem.TagDescriptor.Name.StartsWith(filteringText, StringComparison.InvariantCultureIgnoreCase))
                        yield return tagsListItem;
                }
        }
    }
}

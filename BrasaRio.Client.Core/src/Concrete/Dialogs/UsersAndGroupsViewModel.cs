/*
 * Backs a dialog that shows groups as a tree of their member users and a flat list of all users,
 * with one editor for a group and one for a user. Load fetches the list from the users-and-groups
 * service, merges it into the existing tree, rebuilds the flat user list and restores the earlier
 * selection by name or position. Picking an item first saves pending edits through
 * SavePreviousSelectionChanges, then loads the item's full details into the matching editor. The
 * shared inProgress flag makes selection changes wait out a reload, and hub messages set refresh
 * before reloading so newly appeared items get selected. The filter text narrows either groups or
 * users, depending on the tab.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Annotations;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Concrete.DialogsControls;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Administration;
using BrasaRio.WebDavClient.Models.Administration.Users;
using Group = BrasaRio.Services.Models.UsersAndGroups.Group;
using GroupItem = BrasaRio.Client.Core.Models.GroupItem;
using User = BrasaRio.Services.Models.UsersAndGroups.User;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class UsersAndGroupsViewModel : BaseDialogViewModel
    {
        private string filterText;
        private string searchText;
        private string saveButtonTitle;
        private int selectedTabIndex;
        private object selectedItem;
        private bool isValidItem;
        /// <summary>
        /// Set by the change-request subscription just before Load. While it is true, LoadGroups
        /// and UpdateUsers record each newly added group or user as previousSelection, and a new
        /// group re-sorts Groups. Load resets it to false.
        /// </summary>
        private bool refresh;
        private bool hideInactiveUsers;
        /// <summary>
        /// Passed to the help helper in the constructor to build HelpLink.
        /// </summary>
        public new const string HelpNamespace = "UsersAndGroups";
        /// <summary>
        /// Holds the displayed groups, which may be filtered; allGroups keeps the unfiltered
        /// collection taken at the end of Load, and FilterGroups restores from it.
        /// </summary>
        private ObservableCollection<GroupItem> groups;
        private ObservableCollection<GroupItem> allGroups;
        /// <summary>
        /// Holds the displayed users; allUsersList is the full deduplicated list that FilterGroups
        /// filters and restores from.
        /// </summary>
        private List<UserItem> users;
        private List<UserItem> allUsersList;
        private readonly IUsersAndGroupsService usersAndGroupsService;
        private readonly IPreferencesService preferencesService;
        /// <summary>
        /// Marks a pending, unsaved new group or user. While either is set, Cancel and
        /// ChangeSelection ask before discarding it. Load and a successful SetSelection clear both.
        /// </summary>
        private bool isAddGroupSelected;
        private bool isAddUserSelected;
        private readonly IDialogsService dialogsService;
        /// <summary>
        /// Captured by GetPreviousSelection before a reload and read by FindSelection to pick the
        /// item to reselect.
        /// </summary>
        private int previousIndex;
        private object previousSelection;
        /// <summary>
        /// True while LoadGroups runs. The SelectedItem setter ignores assignments then, and Load
        /// skips its whole body if it is already set.
        /// </summary>
        private bool inProgress;

        /// <summary>
        /// The setter swaps the whole collection, which is how FilterGroups shows a filtered view
        /// without changing allGroups.
        /// </summary>
        public ObservableCollection<GroupItem> Groups
        {
            get => groups;
            set
            {
                groups = value;
                OnNotifyPropertyChanged();
            }
        }

        public List<UserItem> Users
        {
            get => users;
            set
            {
                users = value;
                OnNotifyPropertyChanged();
            }
        }

        public string SaveButtonTitle
        {
            get => saveButtonTitle;
            set
            {
                saveButtonTitle = value;
                OnNotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Filtering runs before the change notification, so listeners already see the narrowed
        /// Groups or Users.
        /// </summary>
        public string FilterText
        {
            get => filterText;
            set
            {
                filterText = value;
                FilterGroups(value);
                OnNotifyPropertyChanged();
            }
        }

        public string SearchText
        {
            get => searchText;
            set
            {
                searchText = value;
                OnNotifyPropertyChanged();
            }
        }

        public EditGroupViewModel EditGroupControl { get; set; }
        public EditUserViewModel EditUserControl { get; set; }
        public SpinnerViewModel SpinnerModel { get; set; }

        /// <summary>
        /// Tab 0 shows groups and any other index shows users. Clearing FilterText here makes
        /// FilterGroups restore the full list for the newly chosen tab.
        /// </summary>
        public int SelectedTabIndex
        {
            get => selectedTabIndex;
            set
            {
                selectedTabIndex = value;
                SearchText = SelectedTabIndex == 0
                    ? CoreTerms.UsersAndGroups_Text_SearchGroups
                    : CoreTerms.UsersAndGroups_Text_SearchUsers;
                FilterText = string.Empty;
                OnNotifyPropertyChanged();
            }
        }

        /// <summary>
        /// NewUser puts the selected group's name into the new user's group list, so adding a user
        /// needs a group in the editor. This value is computed, so callers raise its notification
        /// by hand.
        /// </summary>
        public bool IsAddUserEnabled => EditGroupControl.SelectedGroup != null;

        /// <summary>
        /// Assignments made during a reload are dropped whole: the field, the IsSelected flag and
        /// the editors all stay unchanged.
        /// </summary>
        public object SelectedItem
        {
            get => selectedItem;
            set
            {
                if (inProgress) return;
                selectedItem = value;
                if (selectedItem != null)
                {
                    ((ISelectable) selectedItem).IsSelected = true;
                }

                // ChangeSelection is async void, so this setter returns before the previous edits
                // are saved and the new item is loaded.
                ChangeSelection(value);
                OnNotifyPropertyChanged();
            }
        }

        public bool IsValidItem
        {
            get => isValidItem;
            set
            {
                isValidItem = value;
                OnNotifyPropertyChanged();
            }
        }

        public System.Windows.Input.ICommand Cancel { get; }
        public System.Windows.Input.ICommand ChangeCurrentSelection { get; }
        public System.Windows.Input.ICommand AddUser { get; }
        public System.Windows.Input.ICommand AddGroup { get; }

        /// <summary>
        /// Preferences are written only when the value actually changes. The value is always pushed
        /// to the group editor.
        /// </summary>
        [UsedImplicitly]
        public bool HideInactiveUsers
        {
            get => hideInactiveUsers;
            set
            {
                if (hideInactiveUsers != value)
                {
                    // The save is started without being awaited. When LoadPreferences applies a
                    // stored true over the initial false, it counts as a change and is written
                    // back as well.
                    SaveHideInactiveUsers(value);
                }

                hideInactiveUsers = value;
                OnNotifyPropertyChanged();
                EditGroupControl.HideInactiveUsers = value;
            }
        }

        /// <summary>
        /// Holds the filter text in effect at the last successful SetSelection. SetSelection
        /// compares against it to decide FoundByName.
        /// </summary>
        private string previousFilterText = "";

        /// <summary>
        /// Reload and preference loading are started at the end of the constructor without being
        /// awaited, so the dialog first appears with empty lists.
        /// </summary>
        public UsersAndGroupsViewModel(SpinnerViewModel spinnerModel, ICommandProvider commandProvider,
            IDialogsService dialogsService,
            EditGroupViewModel editGroupControl, EditUserViewModel editUserControl,
            IMessageHub messageHub, IUsersAndGroupsService usersAndGroupsService,
            HelpHelper helpHelper,
            IPreferencesService preferencesService)
        {
            this.usersAndGroupsService = usersAndGroupsService;
            this.preferencesService = preferencesService;
            this.dialogsService = dialogsService;

            spinnerModel.IsBusy = false;
            SpinnerModel = spinnerModel;
            // This runs before the editors are assigned. That is harmless only because allGroups
            // is still null, so the FilterGroups call triggered by clearing the filter returns
            // before it touches EditGroupControl.
            SelectedTabIndex = 0;
            EditGroupControl = editGroupControl;
            EditUserControl = editUserControl;
            allUsersList = new List<UserItem>();
            Groups = new ObservableCollection<GroupItem>();
            HelpLink = helpHelper.GetHelpLink(HelpNamespace);

            // With a pending add, the confirmation's close button ("forget them") closes the
            // dialog and the other button returns to editing. Without one, edits are saved and the
            // dialog closes only if the save succeeds.
            Cancel = commandProvider.CreateRelayCommand(async p =>
            {
                if (isAddUserSelected || isAddGroupSelected)
                {
                    dialogsService.Confirmation(new ConfirmationParameters
                    {
                        ButtonCloseText = CoreTerms.UserAndGroups_Button_ForgetThem,
                        ButtonText = CoreTerms.UserAndGroups_Button_GoBack,
                        ConfirmCallback = () => { },
                        CancelCallback = () => dialogsService.CloseDialog(this),
                        Text = CoreTerms.UsersAndGroups_Text_UnsavedChanges,
                        Title = CoreTerms.UsersAndGroups_Title_CancelChanges
                    });
                }
                else
                {
                    await SaveAllChanges();
                }
            });
            AddUser = commandProvider.CreateRelayCommand(p => NewUser());
            AddGroup = commandProvider.CreateRelayCommand(p => true, p => NewGroup());
            ChangeCurrentSelection = commandProvider.CreateRelayCommand(ChangeSelection);
            // A group or user change request elsewhere reloads the tree with refresh set, so the
            // item that was just added ends up selected.
            var disposible = messageHub.Messages<CommonChangeRequest>().Where(m =>
                    m.Action == CommonAction.UserGroupChangeRequested || m.Action == CommonAction.UserChangeRequested)
                .Subscribe(async e =>
                {
                    refresh = true;
                    await Load();
                });
            // Only the currently selected user row is updated, and only when its name equals the
            // changed login.
            messageHub.Messages<UserInactiveChanged>().Subscribe(x =>
            {
                if (SelectedItem is UserItem details && details.Name == x.UserLogin)
                {
                    details.IsInactive = x.InactiveNewValue;
                }
            });

            // Only the change-request subscription is handed over for disposal with the dialog.
            RegisterForDispose(disposible);
            Load();
            LoadPreferences();
        }

        /// <summary>
        /// A failed save asks whether to discard the changes. Choosing "forget them" closes the
        /// dialog anyway, and "go back" leaves it open.
        /// </summary>
        private async Task SaveAllChanges()
        {
            IsValidItem = await SavePreviousSelectionChanges();
            if (!IsValidItem)
            {
                dialogsService.Confirmation(new ConfirmationParameters
                {
                    ButtonCloseText = CoreTerms.UserAndGroups_Button_ForgetThem,
                    ButtonText = CoreTerms.UserAndGroups_Button_GoBack,
                    ConfirmCallback = () => { },
                    CancelCallback = () => dialogsService.CloseDialog(this),
                    Text = CoreTerms.UsersAndGroups_Text_UnsavedChanges,
                    Title = CoreTerms.UsersAndGroups_Title_CancelChanges
                });
            }
            else
            {
                dialogsService.CloseDialog(this);
            }
        }

        /// <summary>
        /// Both editors and both pending-add flags are cleared first, so any unsaved edits in the
        /// editors are dropped rather than saved during the reload.
        /// </summary>
        private async Task Load()
        {
            isAddUserSelected = false;
            isAddGroupSelected = false;
            EditUserControl.SelectedUser = null;
            EditGroupControl.SelectedGroup = null;
            SpinnerModel.IsBusy = true;
            try
            {
                if (!inProgress)
                {
                    // The previous selection is captured and the groups are merged while the flag
                    // blocks SelectedItem. The flag is released before the selection is restored,
                    // so the assignments below take effect.
                    inProgress = true;
                    GetPreviousSelection();
                    try
                    {
                        await LoadGroups();
                    }
                    finally
                    {
                        inProgress = false;
                    }
                    // With no earlier selection the first group is chosen. If there are no groups,
                    // nothing is selected.
                    if (previousSelection == null && Groups.Count > 0)
                    {
                        SelectedItem = Groups[0];
                    }

                    if (previousSelection != null)
                    {
                        var selection = FindSelection();
                        SelectedItem = selection;
                    }

                    // The unfiltered snapshot is taken after the merge so that clearing the filter
                    // later shows the reloaded tree.
                    allGroups = Groups;
                    refresh = false;
                }
            }
            finally
            {
                SpinnerModel.IsBusy = false;
            }
        }

        private async Task LoadPreferences()
        {
            var prefs = await preferencesService.Load();
            HideInactiveUsers = prefs.HideInactiveUsers;
        }

        /// <summary>
        /// The stored preferences are reloaded and changed in one field before saving, so the other
        /// preference values are kept.
        /// </summary>
        private async Task SaveHideInactiveUsers(bool newValue)
        {
            var prefs = await preferencesService.Load();
            prefs.HideInactiveUsers = newValue;
            await preferencesService.Save(prefs);
        }

        /// <summary>
        /// Only name copies are kept, plus the owning group for users, so the match in
        /// FindSelection goes by name. A user without a group, or any other item, leaves nothing to
        /// restore.
        /// </summary>
        private void GetPreviousSelection()
        {
            switch (SelectedItem)
            {
                case GroupItem group:
                    previousIndex = Groups.IndexOf(group);
                    previousSelection = new GroupItem
                    {
                        Name = group.Name
                    };
                    break;
                case UserItem user:
                    if (user.Group != null)
                    {
                        previousIndex = user.Group.Children.IndexOf(user);
                        previousSelection = new UserItem
                        {
                            Name = user.Name,
                            Group = user.Group
                        };
                    }
                    else
                    {
                        previousIndex = 0;
                        previousSelection = null;
                    }

                    break;
                default:
                    previousIndex = 0;
                    previousSelection = null;
                    break;
            }
        }

        private object FindSelection()
        {
            if (EditGroupControl.SelectedGroup != null && EditGroupControl.IsNewGroup)
            {
                return Groups.FirstOrDefault(g => g.Name == EditGroupControl.SelectedGroupName);
            }
            switch (previousSelection)
            {
                case GroupItem group:
                {
                    // When the group is gone, the group now at the same position is used if that
                    // index exists. For example, with previousIndex 2 and four groups remaining,
                    // Groups[2] is chosen.
                    var g = Groups.FirstOrDefault(gi => gi.Name == group.Name);
                    if (g == null && previousIndex >= 0 && previousIndex < Groups.Count)
                    {
                        return Groups[previousIndex];
                    }

                    if (EditUserControl.SelectedUser != null && EditUserControl.IsNewUser)
                    {
                        return g.Children.FirstOrDefault(u => u.Name == EditUserControl.SelectedUser.Login);
                    }

                    return g;
                }

                case UserItem user:
                {
                    // The group is matched by name and expanded so that the reselected user row is
                    // visible.
                    var g = Groups.FirstOrDefault(gi => gi.Name == user.Group?.Name);
                    if (g != null)
                    {
                        g.IsExpanded = true;
                        var u = g.Children.FirstOrDefault(i => i.Name == user.Name);
                        if (u != null)
                        {
                            return u;
                        }

                        // For a vanished user, the neighbour at the same position is used, or the
                        // last one when the list got shorter. For example, with 3 children
                        // left and previousIndex 3, Children[2] is chosen.
                        if (g.Children.Count > 0)
                        {
                            if (g.Children.Count <= previousIndex)
                            {
                                return g.Children[g.Children.Count - 1];
                            }

                            return g.Children[previousIndex];
                        }

                        // The group itself is returned when it has no users left.
                        return g;
                    }

                    break;
                }
            }

            // Reached when a previous user's group no longer exists.
            return Groups[0];
        }

        /// <summary>
        /// Edits to the current selection are saved first, and nothing happens if that save fails.
        /// Clearing the group editor afterwards turns IsAddUserEnabled off, which is why it is
        /// re-notified.
        /// </summary>
        private async void NewUser()
        {
            if (await SavePreviousSelectionChanges())
            {
                isAddUserSelected = true;
                isAddGroupSelected = false;
                EditUserControl.SelectedUser = new User
                {
                    ListGroups = new List<string> {EditGroupControl.SelectedGroup.Name}
                };
                EditGroupControl.SelectedGroup = null;
                EditUserControl.FoundByName = false;
                OnNotifyPropertyChanged(nameof(IsAddUserEnabled));
            }
        }

        /// <summary>
        /// The group being added starts empty and receives the current Users list. Starting it
        /// clears the user editor.
        /// </summary>
        private async void NewGroup()
        {
            if (await SavePreviousSelectionChanges())
            {
                isAddGroupSelected = true;
                isAddUserSelected = false;
                EditUserControl.SelectedUser = null;
                EditGroupControl.AllUsers = Users;
                EditGroupControl.SelectedGroup = new Group();
                EditGroupControl.FoundByName = false;
            }
        }

        /// <summary>
        /// Merges into the existing GroupItem objects instead of rebuilding them, so the expansion
        /// state of unchanged groups survives a reload. Groups missing from the result are removed
        /// and new ones are added. Existing groups get their members updated through UpdateUsers.
        /// </summary>
        private async Task LoadGroups()
        {
            inProgress = true;
            var groupResult = await usersAndGroupsService.List();
            Users = new List<UserItem>();
            
            // The removal list is copied with ToList before the loop, because removing while
            // enumerating the live collection would throw.
            foreach (var group in groups.Where(group => !groupResult.Select(g => g.Name).Contains(group.Name)).ToList())
            {
                groups.Remove(group);
            }
            foreach (var groupItem in groupResult)
            {
                var existingGroup = Groups.FirstOrDefault(g => g.Name == groupItem.Name);
                if (existingGroup == null)
                {
                    var newGroup = new GroupItem
                    {
                        Name = groupItem.Name,
                        IsExpanded = false
                    };
                    newGroup.Children = new ObservableCollection<UserItem>(groupItem.Users.Select(u =>
                        new UserItem
                        {
                            Name = u.Login,
                            Group = newGroup,
                            IsInactive = u.Inactive
                        }).ToList());
                    // Without refresh, new groups are appended in the order the service returns
                    // them. With refresh, Groups is replaced by a copy sorted by name, and later
                    // additions go into that new collection.
                    groups.Add(newGroup);
                    if (refresh)
                    {
                        Groups = new ObservableCollection<GroupItem>(
                            groups.OrderBy(g => g.Name).ToList());
                        previousSelection = newGroup;
                    }
                }
                else
                {
                    UpdateUsers(groupItem.Users.ToList(), existingGroup);
                }
            }

            // Builds the flat user list: every member of every group, copied without its group,
            // deduplicated by name keeping the first copy, and sorted by name. For example, a user
            // in groups A and B appears once.
            allUsersList = groups
                .SelectMany(g => g.Children.Select(u => u))
                .Select(user => new UserItem
                {
                    Name = user.Name,
                    IsInactive = user.IsInactive
                })
                .GroupBy(p => p.Name)
                .Select(g => g.First())
                .OrderBy(user => user.Name).ToList();
            Users = allUsersList;

            OnNotifyPropertyChanged(nameof(Groups));
            OnNotifyPropertyChanged(nameof(Users));

            // The user editor receives the same collection that is shown in the tree.
            EditUserControl.Groups = Groups;

            inProgress = false;
        }

        /// <summary>
        /// Children whose login is no longer listed are removed, existing ones take the new
        /// Inactive value, and new logins are appended at the end.
        /// </summary>
        private void UpdateUsers(List<WebDavClient.Models.Administration.Users.User> groupItemUsers,
            GroupItem existingGroup)
        {
            foreach (var user in existingGroup.Children.Where(u =>
                !groupItemUsers.Select(gu => gu.Login).Contains(u.Name)).ToList())
            {
                existingGroup.Children.Remove(user);
            }

            foreach (var user in groupItemUsers)
            {
                var existingUser = existingGroup.Children.FirstOrDefault(u => u.Name == user.Login);
                if (existingUser != null)
                {
                    existingUser.IsInactive = user.Inactive;
                    continue;
                }

                var newUser = new UserItem
                {
                    Group = existingGroup,
                    Name = user.Login,
                    IsInactive = user.Inactive
                };
                existingGroup.Children.Add(newUser);
                // With refresh, each new user overwrites previousSelection, so when two users are
                // added, the second one is reselected.
                if (!refresh) continue;
                existingGroup.IsExpanded = true;
                previousSelection = newUser;
            }
        }

        private async void ChangeSelection(object treeItem)
        {
            // Leaving a pending add needs confirmation. "Forget them" drops the new user or group
            // and moves on; "go back" keeps the add.
            if (isAddUserSelected || isAddGroupSelected)
            {
                dialogsService.Confirmation(new ConfirmationParameters
                {
                    ButtonCloseText = CoreTerms.UserAndGroups_Button_ForgetThem,
                    ButtonText = CoreTerms.UserAndGroups_Button_GoBack,
                    ConfirmCallback = () => { },
                    CancelCallback = async () =>
                    {
                        // Emptying both editors first means SetSelection finds nothing to save, so
                        // the pending new item is discarded instead of saved.
                        EditUserControl.SelectedUser = null;
                        EditGroupControl.SelectedGroup = null;
                        await SetSelection(treeItem);
                    },
                    Text = CoreTerms.UsersAndGroups_Text_UnsavedChanges,
                    Title = CoreTerms.UsersAndGroups_Title_CancelChanges
                });
            }
            else
            {
                await SetSelection(treeItem);
            }
        }

        /// <summary>
        /// The switch happens only when saving the previous selection succeeds. Otherwise the
        /// editors keep the old item and IsValidItem turns false.
        /// </summary>
        private async Task SetSelection(object treeItem)
        {
            IsValidItem = await SavePreviousSelectionChanges();
            if (IsValidItem)
            {
                if (treeItem is UserItem itemUser)
                {
                    EditGroupControl.SelectedGroup = null;
                    EditUserControl.SelectedUser = await usersAndGroupsService.LoadUser(itemUser.Name);

                    // FoundByName is cleared when there is no filter, or when the filter has not
                    // changed since the last selection. Otherwise it keeps the true value set by
                    // FilterGroups.
                    if (string.IsNullOrEmpty(FilterText))
                    {
                        EditUserControl.FoundByName = false;
                    }
                    else
                    {
                        if (previousFilterText == FilterText)
                        {
                            EditUserControl.FoundByName = false;
                        }
                    }
                }

                if (treeItem is GroupItem itemGroup)
                {
                    EditUserControl.SelectedUser = null;
                    EditGroupControl.AllUsers = Users;
                    EditGroupControl.SelectedGroup = await usersAndGroupsService.LoadGroup(itemGroup.Name);
                    
                    // As with users, except that a changed filter sets FoundByName to true
                    // explicitly. For example, typing "adm" and then clicking a group gives true,
                    // and clicking another group without changing the filter gives false.
                    if (string.IsNullOrEmpty(FilterText))
                    {
                        EditGroupControl.FoundByName = false;
                    }
                    else
                    {
                        
                        if (previousFilterText == FilterText)
                        {
                            EditGroupControl.FoundByName = false;
                        }
                        else
                        {
                            EditGroupControl.FoundByName = true;
                        }
                    }
                }

                // Recording the filter here makes the next selection with the same filter count as
                // a normal pick rather than a search hit.
                previousFilterText = FilterText;
                isAddUserSelected = false;
                isAddGroupSelected = false;
                // Selecting an existing item ends any pending add.
                OnNotifyPropertyChanged(nameof(IsAddUserEnabled));
            }
        }

        /// <summary>
        /// The user editor saves whenever a user is loaded, but the group editor saves only when it
        /// reports changes. If both save, the group's result is returned. With nothing to save, the
        /// result is true.
        /// </summary>
        private async Task<bool> SavePreviousSelectionChanges()
        {
            var returnValue = true;
            if (EditUserControl.SelectedUser != null)
            {
                returnValue = await EditUserControl.Save();
            }

            if (EditGroupControl.SelectedGroup != null && EditGroupControl.ChangesMade)
            {
                returnValue = await EditGroupControl.Save();
            }

            return returnValue;
        }

        /// <summary>
        /// Matching is a case-sensitive substring test on the name, so "adm" matches "admins" but
        /// not "Admins". A matching group is kept with all its users. An empty filter restores the
        /// full list.
        /// </summary>
        private void FilterGroups(string filteringText)
        {
            if (SelectedTabIndex == 0)
            {
                // Before the first load there is no snapshot to filter, so the call does nothing.
                if (allGroups == null) return;
                if (string.IsNullOrEmpty(filteringText))
                {
                    Groups = allGroups;
                    return;
                }

                var tempGroups = new ObservableCollection<GroupItem>();
                foreach (var group in allGroups)
                {
                    if (group.Name.Contains(filteringText))
                    {
                        tempGroups.Add(group);
                    }
                }

                Groups = tempGroups;
                // A non-empty filter marks the next editor content as found by name, and
                // SetSelection later decides whether to keep that mark.
                EditGroupControl.FoundByName = true;
            }
            else
            {
                if (string.IsNullOrEmpty(filteringText))
                {
                    Users = allUsersList;
                    return;
                }

                var tempUsers = new List<UserItem>();
                // The users tab filters the deduplicated flat list, which exists from construction
                // on, so it needs no null check.
                foreach (var user in allUsersList)
                {
                    if (user.Name.Contains(filteringText))
                    {
                        tempUsers.Add(user);
                    }
                }

                Users = tempUsers;
                EditUserControl.FoundByName = true;
            }
        }
    }
}

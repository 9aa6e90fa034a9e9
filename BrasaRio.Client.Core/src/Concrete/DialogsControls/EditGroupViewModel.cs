/*
 * Backs a dialog for creating, editing and deleting a user group. Setting SelectedGroup splits
 * AllUsers into GroupUsers and NotMemberUsers. The add and remove commands move users between
 * those two collections, rerun the login search and mark the group as changed. Save validates the
 * name against the service's group list, copies GroupUsers onto the group and sends it to the
 * service, while Delete first asks for confirmation. Separate save and delete spinners gate both
 * buttons, and after a new group is saved or a group is deleted a change request is published on
 * the message hub. AllUsers must be set before SelectedGroup, because the split reads it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Administration;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models.UsersAndGroups;

using BrasaRio.WebDavClient.Models.Administration.Users;
using User = BrasaRio.WebDavClient.Models.Administration.Users.User;

namespace BrasaRio.Client.Core.Concrete.DialogsControls
{
    public class EditGroupViewModel : BaseDialogViewModel
    {
        private readonly IDialogsService dialogsService;
        private readonly IMessageHub messageHub;

        private string saveButtonTitle;
        private bool foundByName;
        private ObservableCollection<User> foundUsers;
        private string searchText;
        private Group selectedGroup;
        private ObservableCollection<User> notMemberUsers;
        private ObservableCollection<User> groupUsers;
        private List<UserItem> allUsers;
        private string deleteButtonTitle;
        private bool hideInactiveUsers;
        private readonly IUsersAndGroupsService usersAndGroupsService;

        public ICommand AddToGroup { get; }

        public ICommand RemoveFromGroup { get; }

        public ICommand SaveGroup { get; }

        public ICommand DeleteGroup { get; }

        public bool FoundByName
        {
            get => foundByName;
            set
            {
                foundByName = value;
                OnNotifyPropertyChanged();
            }
        }

        public ObservableCollection<User> FoundUsers
        {
            get => foundUsers;
            set
            {
                foundUsers = value;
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
        public SpinnerViewModel SpinnerModel { get; set; }

        public SpinnerViewModel DeleteSpinnerModel { get; set; }

        public string SearchText
        {
            get => searchText;
            set
            {
                searchText = value;
                // Every change reruns the search, rebuilding FoundUsers from NotMemberUsers,
                // before SearchText's own change notification fires.
                SearchUser(searchText);
                OnNotifyPropertyChanged();
            }
        }

        public Group SelectedGroup
        {
            get => selectedGroup;
            set
            {
                selectedGroup = value;
                // A null group skips the user split but still resets ChangesMade and refreshes the
                // dependent properties.
                if (value != null)
                {
                    GetGroupUsers(value);
                }
                OnNotifyPropertyChanged();

                // Selecting a group drops the pending-change flag, so Save stays disabled for an
                // existing group until a user is added or removed; renaming alone does not set the
                // flag.
                ChangesMade = false;
                OnNotifyPropertyChanged(nameof(SelectedGroupName));
                OnNotifyPropertyChanged(nameof(IsNewGroup));
                OnNotifyPropertyChanged(nameof(DeleteIsEnabled));
                OnNotifyPropertyChanged(nameof(SaveIsEnabled));
            }
        }

        public ObservableCollection<User> NotMemberUsers
        {
            get => notMemberUsers;
            set
            {
                notMemberUsers = value;
                OnNotifyPropertyChanged();
            }
        }

        /// <summary>
        /// True both for a group without an Id, which has not been stored, and when nothing is
        /// selected.
        /// </summary>
        public bool IsNewGroup => SelectedGroup?.Id == null;

        public ObservableCollection<User> GroupUsers
        {
            get => groupUsers;
            set
            {
                groupUsers = value;
                OnNotifyPropertyChanged();
            }
        }

        public string SelectedGroupName
        {
            get => SelectedGroup?.Name;
            set
            {
                // Writes straight into the selected group object and requires a group to be
                // selected.
                SelectedGroup.Name = value;
                OnNotifyPropertyChanged();
            }
        }

        public List<UserItem> AllUsers
        {
            get => allUsers;
            set
            {
                allUsers = value;
                OnNotifyPropertyChanged();
            }
        }

        public string DeleteButtonTitle
        {
            get => deleteButtonTitle;
            set
            {
                deleteButtonTitle = value;
                OnNotifyPropertyChanged();
            }
        }

        public bool HideInactiveUsers
        {
            get => hideInactiveUsers;
            set
            {
                hideInactiveUsers = value;
                OnNotifyPropertyChanged();
            }
        }

        public bool ChangesMade { get; set; }

        /// <summary>
        /// Offered only for an unprotected group whose Users list exists and is empty, and never
        /// while either spinner is busy. It reads the group's Users, which only Save refreshes from
        /// GroupUsers, not the membership being edited.
        /// </summary>
        public bool DeleteIsEnabled => CanDeleteGroup() && !this.DeleteSpinnerModel.IsBusy && !this.SpinnerModel.IsBusy;

        /// <summary>
        /// Example: an unchanged existing group gives false; once a user is added ChangesMade is
        /// true, so it becomes true unless a spinner is busy.
        /// </summary>
        public bool SaveIsEnabled => !this.DeleteSpinnerModel.IsBusy && !this.SpinnerModel.IsBusy && (ChangesMade || this.IsNewGroup);

        public EditGroupViewModel(SpinnerViewModel spinnerModel, ICommandProvider commandProvider, IDialogsService dialogsService, IMessageHub messageHub, IUsersAndGroupsService usersAndGroupsService) : base(commandProvider)
        {
            this.SpinnerModel = spinnerModel;
            // The delete spinner is created here, while the save spinner comes from the caller.
            this.DeleteSpinnerModel = new SpinnerViewModel();
            this.usersAndGroupsService = usersAndGroupsService;

            this.dialogsService = dialogsService;
            this.messageHub = messageHub;

            // Set before the collections exist; SearchUser does nothing while NotMemberUsers is
            // null, so this only stores the empty text.
            SearchText = "";
            AllUsers = new List<UserItem>();
            FoundUsers = new ObservableCollection<User>();
            GroupUsers = new ObservableCollection<User>();
            NotMemberUsers = new ObservableCollection<User>();

            AddToGroup = commandProvider.CreateRelayCommand(AddUserToGroup);
            RemoveFromGroup = commandProvider.CreateRelayCommand(RemoveUserFromGroup);
            SaveGroup = commandProvider.CreateRelayCommand(async (a) => await Save());
            DeleteGroup = commandProvider.CreateRelayCommand(o =>
            {
                dialogsService.Confirmation(new ConfirmationParameters()
                {
                    Title = CoreTerms.EditGroup_Title_DeleteGroup,
                    Text = string.Format(CoreTerms.EditGroup_Message_AreYouSureYouWantDeleteThisGroup, selectedGroup.Name),
                    ConfirmCallback = async () =>
                    {
                        // The finally block restores the delete button title and spinner even when
                        // DeleteGroup throws, and the exception itself is not caught here.
                        try
                        {
                            this.DeleteButtonTitle = CoreTerms.EditGroup_Button_Deleting;
                            this.DeleteSpinnerModel.IsBusy = true;
                            OnNotifyPropertyChanged(nameof(this.DeleteIsEnabled));
                            OnNotifyPropertyChanged(nameof(this.SaveIsEnabled));

                            await this.usersAndGroupsService.DeleteGroup(this.selectedGroup.Id);

                            // Other views are asked to refresh group data only after the delete
                            // call returns without throwing.
                            messageHub.Publish(new CommonChangeRequest
                            {
                                Action = CommonAction.UserGroupChangeRequested
                            });
                        }
                        finally
                        {
                            this.DeleteButtonTitle = CoreTerms.EditGroup_Button_DeleteGroup;
                            this.DeleteSpinnerModel.IsBusy = false;
                            OnNotifyPropertyChanged(nameof(this.DeleteIsEnabled));
                            OnNotifyPropertyChanged(nameof(this.SaveIsEnabled));
                        }
                    }
                });
            });

            SaveButtonTitle = CoreTerms.EditGroup_Button_SaveGroup;
            DeleteButtonTitle = CoreTerms.EditGroup_Button_DeleteGroup;
        }

        /// <summary>
        /// Returns whether validation passed and the save did not fail with a non-conflict service
        /// error; a save that failed with a conflict still returns true.
        /// </summary>
        public async Task<bool> Save()
        {
            // Validation runs before the spinner starts, so an invalid name returns false without
            // any service save.
            var isValid = await Validate();
            if (isValid)
            {
                try
                {
                    SaveButtonTitle = CoreTerms.Common_Button_Saving;
                    this.SpinnerModel.IsBusy = true;
                    OnNotifyPropertyChanged(nameof(this.DeleteIsEnabled));
                    OnNotifyPropertyChanged(nameof(this.SaveIsEnabled));

                    // Membership edits live only in GroupUsers until this copy; without it the
                    // service would get the group's earlier user list.
                    selectedGroup.Users = GroupUsers.ToList();
                    await usersAndGroupsService.SaveGroup(selectedGroup);

                    // Checked after SaveGroup returns, against whatever Id the group holds by
                    // then.
                    if (IsNewGroup)
                    {
                        messageHub.Publish(new CommonChangeRequest
                        {
                            Action = CommonAction.UserGroupChangeRequested
                        });
                    }
                }
                catch (ServiceException e)
                {
                    // Only conflicts are shown to the user; other service errors make Save
                    // return false, and other exception types propagate.
                    if (e.Kind == ServiceExceptionKind.Error)
                    {
                        // Errors of kind Error are reported with the exception's message, and
                        // isValid keeps its value.
                        dialogsService.Information(new InformationParameters()
                        {
                            ButtonText = CoreTerms.Common_Button_OK,
                            Title = CoreTerms.Common_Title_Error,
                            Text = e.Message
                        });
                    }
                    else
                    {
                        isValid = false;
                    }
                }
                finally
                {
                    // Runs on success and failure alike, so the Save button and spinner return to
                    // their idle state.
                    this.SpinnerModel.IsBusy = false;
                    SaveButtonTitle = CoreTerms.EditGroup_Button_SaveGroup;
                    OnNotifyPropertyChanged(nameof(this.DeleteIsEnabled));
                    OnNotifyPropertyChanged(nameof(this.SaveIsEnabled));
                }
            }
            return isValid;
        }

        private async Task<bool> Validate()
        {
            // Counts listed groups with the same name but a different Id, so saving a group under
            // its own name is no clash. A new group with a null Id clashes with any listed group
            // of that name whose Id is set.
            var nameExists = (await usersAndGroupsService.List()).Count(c => c.Name == selectedGroup.Name && c.Id != selectedGroup.Id) > 0;
            if (nameExists)
            {
                var errorMessages = new List<string>() { CoreTerms.EditGroup_Message_GroupWithSuchNameAlreadyExists };
                _validationErrors["SelectedGroupName"] = errorMessages;
                RaiseErrorsChanged(nameof(SelectedGroupName));
            }
            else
            {
                _validationErrors.Remove("SelectedGroupName");
                RaiseErrorsChanged(nameof(SelectedGroupName));
            }
            // The empty-name check comes second and replaces the duplicate message. The else-if
            // keeps a duplicate error from being cleared when the name is not empty: for example,
            // an existing name keeps the duplicate error, and "" gets the required-field message.
            if (string.IsNullOrEmpty(SelectedGroupName))
            {
                var errorMessages = new List<string>() { CoreTerms.Common_Message_FieldIsRequired };
                _validationErrors["SelectedGroupName"] = errorMessages;
                RaiseErrorsChanged(nameof(SelectedGroupName));
            }
            else if (!nameExists)
            {
                _validationErrors.Remove("SelectedGroupName");
                RaiseErrorsChanged(nameof(SelectedGroupName));
            }
            return !HasErrors;
        }

        private bool CanDeleteGroup()
        {
            return selectedGroup?.Users?.Count == 0 && !selectedGroup.IsProtected;
        }

        private void RemoveUserFromGroup(object user)
        {
            // The parameter must be a User. That same object moves from GroupUsers to
            // NotMemberUsers, and the rerun search shows it in FoundUsers if its login matches.
            NotMemberUsers.Add((User)user);
            GroupUsers.Remove((User)user);
            SearchUser(searchText);
            OnNotifyPropertyChanged(nameof(DeleteIsEnabled));

            ChangesMade = true;
            OnNotifyPropertyChanged(nameof(this.SaveIsEnabled));
        }

        private void AddUserToGroup(object user)
        {
            // Mirror of removal: the User leaves NotMemberUsers, joins GroupUsers and drops out of
            // the refreshed FoundUsers.
            NotMemberUsers.Remove((User)user);
            GroupUsers.Add((User)user);
            SearchUser(searchText);
            OnNotifyPropertyChanged(nameof(DeleteIsEnabled));

            ChangesMade = true;
            OnNotifyPropertyChanged(nameof(this.SaveIsEnabled));
        }

        public void SearchUser(string search)
        {
            if (NotMemberUsers != null)
            {
                // Uses string.Contains, which is an ordinal, case-sensitive substring match, so an
                // empty search matches every user. A new collection is built each time.
                FoundUsers = new ObservableCollection<User>(NotMemberUsers.Where(g => g.Login.Contains(search)).ToList());
            }
        }

        private void GetGroupUsers(Group group)
        {
            // Clears any name error left over from the previously selected group.
            _validationErrors.Remove("SelectedGroupName");
            RaiseErrorsChanged(nameof(SelectedGroupName));
            // First treats every known user as a non-member, creating new User objects with only
            // Login and Inactive set.
            NotMemberUsers = new ObservableCollection<User>(AllUsers.Select(user => new User { Login = user.Name, Inactive = user.IsInactive }).ToList());
            GroupUsers = group.Users != null ? new ObservableCollection<User>(group.Users) : new ObservableCollection<User>();

            // For a named group, rebuilds the non-members, leaving out users whose Login matches a
            // member's: AllUsers [ann, bob] with members [bob] gives [ann]. A group with an empty
            // name keeps every user as a non-member, even if it has members.
            if (!string.IsNullOrEmpty(SelectedGroup?.Name))
            {
                NotMemberUsers.Clear();
                foreach (var userItem in AllUsers)
                {
                    if (group.Users?.FirstOrDefault(u => u.Login.Equals(userItem.Name)) == null)
                    {
                        NotMemberUsers.Add(new User { Login = userItem.Name, Inactive = userItem.IsInactive });
                    }
                }
            }
            // FoundUsers becomes the same collection as NotMemberUsers, so it lists every
            // non-member until the next search replaces it.
            FoundUsers = NotMemberUsers;
        }
    }
}

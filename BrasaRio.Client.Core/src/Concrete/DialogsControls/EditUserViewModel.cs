/*
 * Drives the screen for creating or editing one user. It binds the selected User through wrapper
 * properties and moves group names between member and non-member lists. It also shows the download
 * limits of the chosen restriction and generates, accepts or mails a two-factor secret. Assigning
 * SelectedUser is the entry point: it rebuilds the group lists from Groups, resets validation
 * state and clears the password fields for a new user, so Groups should be filled before a user is
 * assigned. Validation errors are kept in the base class's _validationErrors dictionary and
 * announced through RaiseErrorsChanged, while Validate caches its verdict in isValid until a
 * password changes or a save forces a rerun. Save, delete and reset go through
 * IUsersAndGroupsService, toggle their spinners and raise IsSaveEnabled and IsDeleteEnabled, and
 * saved or deleted users are announced on the message hub.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Client;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Administration;
using BrasaRio.Services.Concrete.Internal;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models.UsersAndGroups;
using BrasaRio.WebDavClient.Models.Options;
using Restriction = BrasaRio.WebDavClient.Models.Options.Restriction;

namespace BrasaRio.Client.Core.Concrete.DialogsControls
{
    /// <summary>
    ///  View model for user/group edit controls
    /// </summary>
    public class EditUserViewModel : BaseDialogViewModel
    {
        /// <summary>
        /// Set only by the NewPassword and VerifyPassword setters and cleared by the SelectedUser
        /// setter and by Validate, so a non-forced Validate reruns its checks only after a password
        /// edit.
        /// </summary>
        private bool isDataChanged;
        private readonly IMessageHub messageHub;
        private readonly IContext context;
        /// <summary>
        /// Backing field for FoundByName, which nothing else in this class reads or writes.
        /// </summary>
        private bool foundByName;
        /// <summary>
        /// Every group known to the dialog; GetNotMemberGroups splits these names into the selected
        /// user's member and non-member lists.
        /// </summary>
        private ObservableCollection<GroupItem> groups;
        private ObservableCollection<string> userGroups;
        private ObservableCollection<string> foundGroups;
        private ObservableCollection<string> notMemberGroups;
        /// <summary>
        /// Titles of context.Restrictions, filled once in the constructor; FillLimits maps a chosen
        /// title back to its limits.
        /// </summary>
        private ObservableCollection<string> restrictionsList;
        private string limitPerDay;
        private string limitPerWeek;
        private string limitPerMonth;
        private User selectedUser;
        private string searchText;
        private bool isSendTotpChecked;
        private string newPassword;
        private string verifyPassword;
        private string saveButtonTitle;
        private string deleteButtonTitle;
        private string resetButtonTitle;
        private readonly IUsersAndGroupsService usersAndGroupsService;
        private readonly IDialogsService dialogsService;
        private readonly INotificationHelper notificationHelper;
        private int selectedIndex;
        private bool isShareAvailable;
        private bool isInProgress;
        private int savingProgress;
        /// <summary>
        /// True while the user is typing an existing two-factor secret; while it is set
        /// IsPasswordVisible reports false.
        /// </summary>
        private bool isEnteringExistingCode;

        #region Bindings properties

        /// <summary>
        ///  Gets a command for adding group to user
        /// </summary>
        public ICommand AddGroup { get; }

        /// <summary>
        /// Gets a command for removing group from user
        /// </summary>
        public ICommand RemoveGroup { get; }

        /// <summary>
        /// Gets a command for resetting user
        /// </summary>
        public ICommand ResetUser { get; }

        /// <summary>
        /// Gets command for generating new code for Google authenticator
        /// </summary>
        public ICommand GenerateNewSecret { get; }

        /// <summary>
        /// Gets command for confirmation existing secret
        /// </summary>
        public ICommand EnterExistingSecret { get; }

        /// <summary>
        /// Gets a command for sending email with entered secret
        /// </summary>
        public ICommand SendEnteredSecret { get; }

        /// <summary>
        /// Gets a command tfor resending email with generated code
        /// </summary>
        public ICommand ResendEmailWithQRCode { get; }

        /// <summary>
        /// Gets a command for save user
        /// </summary>
        public ICommand SaveUser { get; }

        /// <summary>
        /// Gets a command for delete user
        /// </summary>
        public ICommand DeleteUser { get; }

        /// <summary>
        /// Enables/disables combobox if user has any restriction
        /// </summary>
        public bool IsComboBoxEnabled
        {
            // The restriction combobox is enabled only when the context supplied at least one
            // restriction title.
            get { return RestrictionsList.Count > 0; }
        }

        /// <summary>
        /// Gets or sets flag if user or group is found by name
        /// </summary>
        public bool FoundByName
        {
            get
            {
                return foundByName;
            }

            set
            {
                foundByName = value;
                OnNotifyPropertyChanged("FoundByName");
            }
        }

        /// <summary>
        /// Gets or sets list of all users groups
        /// </summary>
        public ObservableCollection<GroupItem> Groups
        {
            get
            {
                return groups;
            }

            set
            {
                groups = value;
                OnNotifyPropertyChanged("Groups");
            }
        }

        /// <summary>
        /// Gets or sets selected user's groups
        /// </summary>
        public ObservableCollection<string> UserGroups
        {
            get
            {
                return userGroups;
            }

            set
            {
                userGroups = value;
                OnNotifyPropertyChanged("UserGroups");
            }
        }

        /// <summary>
        /// Gets or sets users groups that serch result
        /// </summary>
        public ObservableCollection<string> FoundGroups
        {
            get
            {
                return foundGroups;
            }

            set
            {
                foundGroups = value;
                OnNotifyPropertyChanged("FoundGroups");
            }
        }

        /// <summary>
        /// Gets or sets not users groups
        /// </summary>
        public ObservableCollection<string> NotMemberGroups
        {
            get
            {
                return notMemberGroups;
            }

            set
            {
                notMemberGroups = value;
                OnNotifyPropertyChanged("NotMemberGroups");
            }
        }

        /// <summary>
        /// Gets or sets restrictions list
        /// </summary>
        public ObservableCollection<string> RestrictionsList
        {
            get
            {
                return restrictionsList;
            }

            set
            {
                restrictionsList = value;
                OnNotifyPropertyChanged("RestrictionsList");
            }
        }

        /// <summary>
        /// Gets or sets name of restrictions for selected user
        /// </summary>
        public string SelectedUserRestrictions
        {
            get
            {
                // With no user selected, or a user without a restriction, the binding shows the
                // localized "none" text instead of null.
                return SelectedUser?.Restrictions ?? CoreTerms.Common_Text_None;
            }

            set
            {
                // The setter also reloads the three limit properties through FillLimits, so the
                // displayed limits follow the chosen restriction; it needs a selected user, since
                // SelectedUser is dereferenced without a null check.
                SelectedUser.Restrictions = value;
                FillLimits(value);
                OnNotifyPropertyChanged("SelectedUserRestrictions");
            }
        }

        /// <summary>
        /// Gets or sets daily loads for selected user
        /// </summary>
        public string LimitPerDay
        {
            get
            {
                // A null backing value, as before FillLimits has ever found a restriction, is
                // shown as the localized "unlimited" text.
                return limitPerDay ?? CoreTerms.Common_Text_Unlimited;
            }

            set
            {
                limitPerDay = value;
                OnNotifyPropertyChanged("LimitPerDay");
            }
        }

        /// <summary>
        ///  Gets or sets weekly loads for selected user
        /// </summary>
        public string LimitPerWeek
        {
            get
            {
                return limitPerWeek ?? CoreTerms.Common_Text_Unlimited;
            }

            set
            {
                limitPerWeek = value;
                OnNotifyPropertyChanged("LimitPerWeek");
            }
        }

        /// <summary>
        /// Gets or sets monthly loads for selected user
        /// </summary>
        public string LimitPerMonth
        {
            get
            {
                return limitPerMonth ?? CoreTerms.Common_Text_Unlimited;
            }

            set
            {
                limitPerMonth = value;
                OnNotifyPropertyChanged("LimitPerMonth");
            }
        }

        /// <summary>
        /// Gets status if this group not last in groups
        /// </summary>
        public bool NotLastGroup
        {
            // The null-conditional comparison yields false when UserGroups is null, so the remove
            // control is offered only while the user belongs to two or more groups.
            get { return UserGroups?.Count > 1; }
        }

        /// <summary>
        /// Gets true if user is new
        /// </summary>
        public bool IsNewUser
        {
            // A user without an Id has not been stored yet; with no user selected the comparison
            // null == null also makes this true.
            get { return SelectedUser?.Id == null; }
        }

        /// <summary>
        /// Gets or sets selected user
        /// </summary>
        public User SelectedUser
        {
            get { return selectedUser; }

            set
            {
                // The order matters here: the validation cache is reset first, then the group
                // lists are rebuilt from the new user, then its restriction is written back
                // through SelectedUserRestrictions so the limits refresh, and only then are the
                // dependent bindings notified.
                selectedUser = value;
                isDataChanged = false;
                isValid = true;
                if (value != null)
                {
                    GetNotMemberGroups(value);
                    // Assigning the user's own restriction back to itself is done for the side
                    // effect in the setter: FillLimits recomputes the day, week and month limits
                    // for this user.
                    SelectedUserRestrictions = SelectedUser.Restrictions;
                }

                // Resets the selection index bound as the selected restriction each time the user
                // changes.
                SelectedIndex = 0;
                OnNotifyPropertyChanged("SelectedUser");
                OnNotifyPropertyChanged("IsNewUser");
                OnNotifyPropertyChanged("IsPasswordVisible");
                OnNotifyPropertyChanged("RealName");
                OnNotifyPropertyChanged("Login");
                OnNotifyPropertyChanged("TotpEnabled");
                OnNotifyPropertyChanged("TotpSecret");
                OnNotifyPropertyChanged("IsDeleteEnabled");
                OnNotifyPropertyChanged("PasswordWarning");
                OnNotifyPropertyChanged("IsInactive");

                if (IsNewUser)
                {
                    // The backing fields are cleared directly instead of through the NewPassword
                    // and VerifyPassword setters, so isDataChanged stays false and no mismatch
                    // validation runs; any errors left over from a previous user are removed and
                    // announced by hand.
                    newPassword = string.Empty;
                    OnNotifyPropertyChanged("NewPassword");
                    _validationErrors.Remove("NewPassword");
                    RaiseErrorsChanged("NewPassword");
                    verifyPassword = string.Empty;
                    OnNotifyPropertyChanged("VerifyPassword");
                    _validationErrors.Remove("VerifyPassword");
                    RaiseErrorsChanged("VerifyPassword");
                }
            }
        }

        /// <summary>
        /// Gets or sets search text
        /// </summary>
        public string SearchText
        {
            get { return searchText; }

            set
            {
                searchText = value;
                // Every keystroke refilters FoundGroups; SearchGroup skips the filter while
                // NotMemberGroups is still null, as it is when the constructor first sets this
                // property.
                SearchGroup(searchText);
                OnNotifyPropertyChanged("SearchText");
            }
        }

        /// <summary>
        /// Gets or sets user login
        /// </summary>
        public string Login
        {
            get
            {
                return SelectedUser?.Login;
            }

            set
            {
                SelectedUser.Login = value;
                OnNotifyPropertyChanged("Login");
            }
        }

        /// <summary>
        /// Gets or sets user's Google authenticator code
        /// </summary>
        public string TotpSecret
        {
            get
            {
                return SelectedUser?.TotpSecret;
            }

            set
            {
                // The secret is stored on the user first and then checked, so an over-long or
                // undecodable value is kept but flagged with a TotpSecret validation error.
                SelectedUser.TotpSecret = value;
                ValidateTotpSecret();
                OnNotifyPropertyChanged("TotpSecret");
            }
        }

        /// <summary>
        /// Gets or sets SelectedUser's TOTP activated state if SelectedUser is not 'null'
        /// </summary>
        public bool TotpEnabled
        {
            get
            {
                return this.SelectedUser?.TotpEnabled ?? false;
            }

            set
            {
                // Enabling requires an email address; when ValidateEmail fails it shows a warning,
                // the user's flag stays false, and the notification below makes the checkbox read
                // back false.
                if (value)
                {
                    if (this.ValidateEmail())
                    {
                        this.SelectedUser.TotpEnabled = value;
                        // Turning two-factor on also ticks the send-by-email option and replaces
                        // any existing secret with a freshly generated one.
                        this.IsSendTotpChecked = true;
                        this.DoGenerateNewSecret();
                    }
                }
                else
                {
                    this.SelectedUser.TotpEnabled = value;
                }

                this.OnNotifyPropertyChanged("TotpEnabled");
            }
        }

        /// <summary>
        /// Gets or sets flag if need to send secret code to email
        /// </summary>
        public bool IsSendTotpChecked
        {
            get
            {
                return isSendTotpChecked;
            }

            set
            {
                isSendTotpChecked = value;
                OnNotifyPropertyChanged("IsSendTotpChecked");
            }
        }

        /// <summary>
        /// Gets or sets user's real name
        /// </summary>
        public string RealName
        {
            get
            {
                return SelectedUser?.RealName;
            }

            set
            {
                SelectedUser.RealName = value;
                if (IsNewUser)
                {
                    // Only new users get a login derived from the real name, lower-cased with
                    // spaces removed; for example "Main Office" becomes "mainoffice". Existing
                    // users keep their login when the real name changes. The call needs a non-null
                    // RealName.
                    SelectedUser.Login = SelectedUser.RealName.ToLowerInvariant().Replace(" ", "");
                    OnNotifyPropertyChanged("Login");
                }

                OnNotifyPropertyChanged("RealName");
            }
        }

        /// <summary>
        /// Gets or sets new password
        /// </summary>
        public string NewPassword
        {
            get { return newPassword; }

            set
            {
                newPassword = value;
                // Marks the form dirty so the next non-forced Validate, as used by SaveUser's
                // CanExecute, reruns all checks instead of returning the cached result.
                isDataChanged = true;
                // Only the match between the two password fields is checked on each keystroke;
                // emptiness and strength are checked by Validate.
                ValidateVerifyPassword();
                OnNotifyPropertyChanged("NewPassword");
            }
        }

        /// <summary>
        /// Gets or sets verify password
        /// </summary>
        public string VerifyPassword
        {
            get { return verifyPassword; }

            set
            {
                verifyPassword = value;
                // Same dirty-marking and mismatch check as NewPassword, so an edit to either field
                // updates the VerifyPassword error.
                isDataChanged = true;
                ValidateVerifyPassword();
                OnNotifyPropertyChanged("VerifyPassword");
            }
        }

        /// <summary>
        /// Gets or sets Save button title
        /// </summary>
        public string SaveButtonTitle
        {
            get
            {
                return saveButtonTitle;
            }

            set
            {
                saveButtonTitle = value;
                OnNotifyPropertyChanged("SaveButtonTitle");
            }
        }

        /// <summary>
        /// Gets or sets Delete button title
        /// </summary>
        public string DeleteButtonTitle
        {
            get
            {
                return deleteButtonTitle;
            }

            set
            {
                deleteButtonTitle = value;
                OnNotifyPropertyChanged("DeleteButtonTitle");
            }
        }

        /// <summary>
        /// Title of the button that clears the selected user's restrictions; ResetUserRestrictions
        /// restores it when the reset finishes.
        /// </summary>
        public string ResetButtonTitle
        {
            get
            {
                return resetButtonTitle;
            }

            set
            {
                resetButtonTitle = value;
                OnNotifyPropertyChanged("ResetButtonTitle");
            }
        }

        /// <summary>
        /// Chooses the two-factor checkbox label according to ServerSupports2FA.
        /// </summary>
        public string EnableTwoFactorAuthenticationText
        {
            get
            {
                if (!this.ServerSupports2FA)
                {
                    return ClientTerms.UsersAndGroups_CheckBox_EnableTwoFactorAuthentication_not_Supported;
                }

                return ClientTerms.UsersAndGroups_CheckBox_EnableTwoFactorAuthentication;
            }
        }

        /// <summary>
        /// Read by EnableTwoFactorAuthenticationText to decide which checkbox label to show.
        /// </summary>
        public bool ServerSupports2FA
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Hides the password controls for existing users
        /// </summary>
        public bool IsPasswordVisible
        {
            // Password fields are shown only for a stored user that is not in the middle of
            // entering an existing secret, so both IsNewUser and IsEnteringExistingCode changes
            // must raise this property.
            get { return !IsNewUser && !IsEnteringExistingCode; }
        }

        public bool IsDeleteEnabled
        {
            get
            {
                // Delete is offered only for a user that already has an Id and while neither a
                // save nor a delete is running; the busy spinners are why every save and delete
                // step raises this property by hand.
                return !string.IsNullOrEmpty(selectedUser?.Id) && !DeleteSpinnerModel.IsBusy && !SpinnerModel.IsBusy;
            }
        }

        public bool IsSaveEnabled
        {
            get
            {
                // Saving is blocked while a save or a delete is running.
                return !DeleteSpinnerModel.IsBusy && !SpinnerModel.IsBusy;
            }
        }

        /// <summary>
        /// Spinner for the save operation, supplied by the caller; Save toggles its IsBusy.
        /// </summary>
        public SpinnerViewModel SpinnerModel { get; set; }

        /// <summary>
        /// Spinner for the delete operation, created here and toggled inside the delete
        /// confirmation callback.
        /// </summary>
        public SpinnerViewModel DeleteSpinnerModel { get; set; }

        /// <summary>
        /// Spinner for resetting restrictions, toggled by ResetUserRestrictions.
        /// </summary>
        public SpinnerViewModel ResetSpinnerModel { get; set; }

        /// <summary>
        /// Gets or sets selected restriction
        /// </summary>
        public int SelectedIndex
        {
            get { return selectedIndex; }

            set
            {
                selectedIndex = value;
                OnNotifyPropertyChanged("SelectedIndex");
            }
        }

        /// <summary>
        /// Gets or sets flag SHARING feature
        /// </summary>
        public bool IsShareAvailable
        {
            get
            {
                return isShareAvailable;
            }

            set
            {
                isShareAvailable = value;
                // Set once in the constructor from the context's allowed feature flags.
                OnNotifyPropertyChanged("IsShareAvailable");
            }
        }

        /// <summary>
        /// Gets or sets flag that notifies UI to show spinner
        /// </summary>
        public bool IsInProgress
        {
            get { return isInProgress; }

            set
            {
                isInProgress = value;
                OnNotifyPropertyChanged("IsInProgress");
            }
        }

        /// <summary>
        /// Gets or sets value of progress indicator
        /// </summary>
        public int SavingProgress
        {
            get { return savingProgress; }

            set
            {
                // Progress value for the two-factor operations; they set it to 20, 50 and 99 as
                // their steps complete.
                savingProgress = value;
                OnNotifyPropertyChanged("SavingProgress");
            }
        }

        /// <summary>
        /// This is true while entering existing TOTP code, false otherwise
        /// </summary>
        public bool IsEnteringExistingCode
        {
            get
            {
                return this.isEnteringExistingCode;
            }

            set
            {
                this.isEnteringExistingCode = value;
                // Also raises IsPasswordVisible, because that property is computed from this flag.
                this.OnNotifyPropertyChanged("IsEnteringExistingCode");
                this.OnNotifyPropertyChanged("IsPasswordVisible");
            }
        }

        public bool IsInactive
        {
            get
            {
                return SelectedUser?.IsInactive ?? false;
            }

            set
            {
                // The message is published only when the flag actually changes, and it carries the
                // login and the new value so listeners can react without reading this view model.
                if (SelectedUser.IsInactive != value)
                {
                    SelectedUser.IsInactive = value;
                    this.messageHub.Publish(new UserInactiveChanged()
                    {
                        UserLogin = SelectedUser.Login,
                        InactiveNewValue = value
                    });
                }
            }
        }

        public string PasswordWarning
        {
            get
            {
                // The warning text comes straight from the context and may be null;
                // ValidateStrengthPassword uses it in the same way.
                return this.context.PasswordRegexWarning;
            }
        }

        #endregion

        /// <summary>
        /// Result of the last full Validate run; starts true and is reset to true whenever a new
        /// user is selected, so a freshly selected user can be saved until a password edit triggers
        /// a new check.
        /// </summary>
        private bool isValid = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="EditUserViewModel"/> class
        /// </summary>
        public EditUserViewModel(SpinnerViewModel spinnerModel, IDialogsService dialogsService,
                IMessageHub messageHub, IContext context, ICommandProvider commandProvider,
                INotificationHelper notificationHelper, IUsersAndGroupsService usersAndGroupsService)
            : base(commandProvider)
        {
            // Stores the services first, because the property setters called further down
            // (SearchText, RestrictionsList and the button titles) raise notifications and read
            // state.
            this.usersAndGroupsService = usersAndGroupsService;
            this.messageHub = messageHub;
            this.context = context;
            this.dialogsService = dialogsService;
            this.notificationHelper = notificationHelper;
            SpinnerModel = spinnerModel;
            DeleteSpinnerModel = new SpinnerViewModel();
            ResetSpinnerModel = new SpinnerViewModel();
            // Runs SearchGroup before NotMemberGroups exists; the null guard in SearchGroup makes
            // this a no-op that only initializes the search text to empty.
            this.SearchText = string.Empty;
            // Restriction titles are snapshotted here; later changes to context.Restrictions do
            // not reach this list, though FillLimits still reads the context each time.
            this.RestrictionsList = new ObservableCollection<string>(context.Restrictions.Select(t => t.Title));
            this.NotMemberGroups = new ObservableCollection<string>();
            this.Groups = new ObservableCollection<GroupItem>();
            RemoveGroup = commandProvider.CreateRelayCommand(RemoveGroupFromUser);
            AddGroup = commandProvider.CreateRelayCommand(AddUserToGroup);
            FoundGroups = new ObservableCollection<string>();
            // The two-factor commands are available only while a user is selected.
            this.GenerateNewSecret = commandProvider.CreateRelayCommand(
                (p) => this.SelectedUser != null,
                (a) =>
                    {
                        this.DoGenerateNewSecret();
                    });
            this.EnterExistingSecret = commandProvider.CreateRelayCommand(
                (p) => this.SelectedUser != null,
                this.DoEnterExistingSecret);
            // CanExecute reruns ValidateTotpSecret, so each query also refreshes the TotpSecret
            // error shown in the view.
            this.SendEnteredSecret = commandProvider.CreateRelayCommand(
                (a) => { return this.ValidateTotpSecret(); },
                async (a) =>
                     {
                         await this.DoSendEnteredSecret();
                     });
            this.ResendEmailWithQRCode = commandProvider.CreateRelayCommand(
                (p) => this.SelectedUser != null,
                this.DoResendEmailWithQRCode);
            ResetUser = commandProvider.CreateRelayCommand((p) => this.SelectedUser != null, this.ResetUserRestrictions);
            // CanExecute uses the cached, non-forced Validate, while Save itself runs a forced
            // validation before writing anything.
            SaveUser = commandProvider.CreateRelayCommand((a) => { return Validate(); }, async (a) => { await Save(); });
            // Deleting first asks for confirmation; the actual delete happens in the confirm
            // callback.
            DeleteUser = commandProvider.CreateRelayCommand(obj =>
            {
                dialogsService.Confirmation(new ConfirmationParameters
                {
                    Title = CoreTerms.EditGroup_Title_DeleteGroup,
                    Text = string.Format(CoreTerms.EditUser_Text_WantToDeleteUser, SelectedUser.Login),
                    ConfirmCallback = async () =>
                    {
                        try
                        {
                            // The delete spinner is set before the service call and cleared in
                            // finally, so the save and delete buttons are re-enabled even when the
                            // delete throws.
                            DeleteButtonTitle = CoreTerms.Common_Text_Deleting;
                            DeleteSpinnerModel.IsBusy = true;
                            OnNotifyPropertyChanged("IsDeleteEnabled");
                            OnNotifyPropertyChanged("IsSaveEnabled");
                            await this.usersAndGroupsService.DeleteUser(this.selectedUser.Id);
                            // After a successful delete, listeners are asked to reload users and
                            // the selection is cleared, which also resets the group lists and the
                            // validation state through the SelectedUser setter.
                            messageHub.Publish(new CommonChangeRequest { Action = CommonAction.UserChangeRequested });
                            SelectedUser = null;
                        }
                        finally
                        {
                            DeleteButtonTitle = CoreTerms.EditUser_Button_DeleteUser;
                            DeleteSpinnerModel.IsBusy = false;
                            OnNotifyPropertyChanged("IsDeleteEnabled");
                            OnNotifyPropertyChanged("IsSaveEnabled");
                        }
                    }
                });
            });
            this.SaveButtonTitle = CoreTerms.EditUser_Button_SaveUser;
            this.DeleteButtonTitle = CoreTerms.EditUser_Button_DeleteUser;
            this.ResetButtonTitle = CoreTerms.EditUser_Button_ResetUserRestrictions;
            // Sharing controls depend on the Shares flag in the features the context allows.
            IsShareAvailable = context.AllowedFeatures.HasFlag(WebDavClient.Models.Features.Shares);
        }

        /// <summary>
        /// Removes all user's restrictions
        /// </summary>
        /// <param name="treeItem"></param>
        private async void ResetUserRestrictions(object treeItem)
        {
            // Does nothing without a selected user; the reset is keyed by login, not by Id.
            if (SelectedUser != null)
            {
                ResetSpinnerModel.IsBusy = true;
                OnNotifyPropertyChanged("ResetButtonTitle");
                // The spinner is cleared whether or not the reset succeeds.
                try
                {
                    await this.usersAndGroupsService.ResetUser(this.SelectedUser.Login);
                    // Only a ServiceException is turned into an error dialog; the spinner and
                    // title are restored in finally in every case.
                    this.notificationHelper.ShowGeneralMessage(
                        CoreTerms.NotificationHelper_Text_UserRestrictionsReset,
                        CoreTerms.NotificationHelper_Title_ResetUser);
                }
                catch (ServiceException ex)
                {
                    dialogsService.Information(new InformationParameters
                    {
                        ButtonText = CoreTerms.Common_Button_OK,
                        Title = CoreTerms.Common_Title_Error,
                        Text = ex.Message
                    });
                }
                finally
                {
                    ResetSpinnerModel.IsBusy = false;
                    ResetButtonTitle = CoreTerms.EditUser_Button_ResetUserRestrictions;
                    OnNotifyPropertyChanged("ResetButtonTitle");
                }
            }
        }

        /// <summary>
        /// Generates the new secret for Google authenticator
        /// </summary>
        private void DoGenerateNewSecret()
        {
            // Builds a 20-byte random key with the cryptographic random number generator, which
            // matches the 20-byte ceiling that ValidateTotpSecret enforces after decoding.
            if (this.SelectedUser != null)
            {
                IsInProgress = true;
                SavingProgress = 99;
                var newKey = new byte[20];
                using (var random = RandomNumberGenerator.Create())
                {
                    random.GetBytes(newKey);
                }

                // The encoded key is written to the model directly rather than through the
                // TotpSecret setter, so no validation runs here and only the property notification
                // is raised.
                this.SelectedUser.TotpSecret = SecretEncodingHelper.Encode(newKey, false);
                IsInProgress = false;
                this.OnNotifyPropertyChanged("TotpSecret");
            }
        }

        /// <summary>
        /// Sends email with QR code
        /// </summary>
        /// <param name="treeItem"></param>
        private async void DoResendEmailWithQRCode(object treeItem)
        {
            // Mails the QR code only when the send option is ticked; otherwise the progress flag
            // is just raised and cleared again.
            if (this.SelectedUser != null)
            {
                IsInProgress = true;
                SavingProgress = 50;
                if (this.IsSendTotpChecked)
                {
                    await this.usersAndGroupsService.SendEmailQRCode(this.SelectedUser.Login);
                    SavingProgress = 99;
                }

                IsInProgress = false;
            }
        }

        /// <summary>
        /// Sends entered secret to server
        /// </summary>
        /// <returns></returns>
        private async Task DoSendEnteredSecret()
        {
            // Stores the whole user, including the typed secret, before the optional QR email,
            // then leaves existing-secret entry mode, which shows the password fields again.
            if (this.SelectedUser != null)
            {
                IsInProgress = true;
                SavingProgress = 20;

                // Progress moves from 20 to 50 once the save returns, and to 99 only if an email
                // was sent.
                await this.usersAndGroupsService.SaveUser(this.SelectedUser);
                SavingProgress = 50;
                if (this.IsSendTotpChecked)
                {
                    await this.usersAndGroupsService.SendEmailQRCode(this.SelectedUser.Login);
                    SavingProgress = 99;
                }

                this.IsEnteringExistingCode = false;
                IsInProgress = false;
            }
        }

        /// <summary>
        /// Enables text input for existing Google authenticator user
        /// </summary>
        /// <param name="treeItem"></param>
        private void DoEnterExistingSecret(object treeItem)
        {
            if (this.SelectedUser != null)
            {
                // Switches the view into secret entry mode; the typed value reaches the user
                // through the TotpSecret setter and is sent by SendEnteredSecret.
                this.IsEnteringExistingCode = true;
            }
        }

        /// <summary>
        /// Validates that new password is not empty
        /// </summary>
        private void ValidateNonEmptyPassword()
        {
            // Null and empty both count as missing, but whitespace does not; the error replaces
            // any earlier NewPassword error.
            if (string.IsNullOrEmpty(NewPassword))
            {
                _validationErrors["NewPassword"] = new List<string> { CoreTerms.Common_Error_PasswordIsRequired };
                RaiseErrorsChanged("NewPassword");
            }
            else
            {
                _validationErrors.Remove("NewPassword");
                RaiseErrorsChanged("NewPassword");
            }
        }

        /// <summary>
        /// Validates that verify password is not empty
        /// </summary>
        private void ValidateNonEmptyVerifyPassword()
        {
            // Same rule as ValidateNonEmptyPassword, applied to the confirmation field.
            if (string.IsNullOrEmpty(VerifyPassword))
            {
                _validationErrors["VerifyPassword"] = new List<string> { CoreTerms.Common_Error_PasswordIsRequired };
                RaiseErrorsChanged("VerifyPassword");
            }
            else
            {
                _validationErrors.Remove("VerifyPassword");
                RaiseErrorsChanged("VerifyPassword");
            }
        }

        /// <summary>
        /// Validates that verify and new passwords are equal
        /// </summary>
        private void ValidateVerifyPassword()
        {
            // A mismatch is reported only when both fields hold text, so a half-filled form shows
            // no mismatch; for example "abc" against "abd" sets the error, while "abc" against an
            // empty field clears it.
            if (!string.IsNullOrEmpty(newPassword) &&
                !string.IsNullOrEmpty(verifyPassword) &&
                newPassword != verifyPassword)
            {
                _validationErrors["VerifyPassword"] = new List<string>
                {
                    CoreTerms.EditUser_Message_NewPasswordDontMutch
                };
                RaiseErrorsChanged("VerifyPassword");
            }
            else
            {
                _validationErrors.Remove("VerifyPassword");
                RaiseErrorsChanged("VerifyPassword");
            }
        }

        /// <summary>
        /// Validates that email filed filled
        /// </summary>
        private bool ValidateEmail()
        {
            // Whitespace-only addresses count as missing; the warning dialog is shown here and
            // false is returned so TotpEnabled leaves two-factor off.
            if (string.IsNullOrWhiteSpace(SelectedUser?.Email))
            {
                this.dialogsService.Information(new InformationParameters
                {
                    ButtonText = CoreTerms.Common_Button_OK,
                    Title = CoreTerms.Common_Title_WarningNoDots,
                    Text = CoreTerms.EditUser_Message_EnterEmail
                });
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates that TOTP secret not more than 32 chars
        /// </summary>
        private bool ValidateTotpSecret()
        {
            // check secret length
            try
            {
                // The encoded secret is decoded back to bytes and rejected above 20 bytes; any
                // exception from decoding, including for text that is not valid for the encoding,
                // is reported as an invalid secret.
                if (SecretEncodingHelper.Decode(TotpSecret).Length > 20)
                {
                    _validationErrors["TotpSecret"] = new List<string> { CoreTerms.EditUser_Message_TotpSecretTooLong };
                    RaiseErrorsChanged("TotpSecret");
                }
                else
                {
                    this._validationErrors.Remove("TotpSecret");
                    this.RaiseErrorsChanged("TotpSecret");
                }
            }
            catch
            {
                _validationErrors["TotpSecret"] = new List<string> { CoreTerms.EditUser_Message_TotpSecretInvalid };
                RaiseErrorsChanged("TotpSecret");
            }

            // The result reflects HasErrors instead of only this check, so an error left on
            // another field also makes SendEnteredSecret unavailable.
            return !HasErrors;
        }

        /// <summary>
        /// Saves new or modified user
        /// </summary>
        public async Task<bool> Save()
        {
            try
            {
                // A forced validation runs even when nothing was marked as changed, so the checks
                // are always current at save time.
                if (Validate(true))
                {
                    SaveButtonTitle = CoreTerms.Common_Button_Saving;
                    SpinnerModel.IsBusy = true;
                    OnNotifyPropertyChanged("IsDeleteEnabled");
                    OnNotifyPropertyChanged("IsSaveEnabled");

                    // The edited member list and the chosen restriction are copied onto the model
                    // only now; until a save succeeds, group and restriction edits exist only in
                    // this view model.
                    SelectedUser.ListGroups = UserGroups.ToList();
                    SelectedUser.Restrictions = SelectedUserRestrictions;

                    // A stored user whose password field is empty keeps the password it has; a new
                    // user always sends the field, which the forced validation has already
                    // required to be filled.
                    if (IsNewUser || !string.IsNullOrEmpty(NewPassword))
                    {
                        SelectedUser.Password = NewPassword;
                    }

                    await usersAndGroupsService.SaveUser(SelectedUser);

                    // The QR email is sent only after the user is saved, and only when the send
                    // option is ticked and a secret exists.
                    if (IsSendTotpChecked && !string.IsNullOrEmpty(SelectedUser.TotpSecret))
                    {
                        await usersAndGroupsService.SendEmailQRCode(SelectedUser.Login);
                    }

                    // Only creating a user asks listeners to reload the user list; edits to an
                    // existing user do not publish this request.
                    if (IsNewUser)
                    {
                        messageHub.Publish(new CommonChangeRequest { Action = CommonAction.UserChangeRequested });
                    }

                    IsEnteringExistingCode = false;
                    return true;
                }

                return false;
            }
            catch (ServiceException ex)
            {
                // Only errors of kind Error are shown to the user; other kinds end the save
                // quietly with false.
                if (ex.Kind == ServiceExceptionKind.Error)
                {
                    dialogsService.Information(new InformationParameters
                    {
                        ButtonText = CoreTerms.Common_Button_OK,
                        Title = CoreTerms.Common_Title_Error,
                        Text = ex.Message
                    });
                }

                return false;
            }
            finally
            {
                // Runs on every exit path, including the early false return after failed
                // validation, so the spinner is always cleared and the title restored.
                SpinnerModel.IsBusy = false;
                SaveButtonTitle = CoreTerms.EditUser_Button_SaveUser;
                OnNotifyPropertyChanged("IsDeleteEnabled");
                OnNotifyPropertyChanged("IsSaveEnabled");
            }
        }

        /// <summary>
        /// Check password it is strength regex
        /// </summary>
        private void ValidateStrengthPassword()
        {
            // The rule is skipped when the context has no regex or the password is empty. A
            // failing password gets the context's warning text or, if that is null, a message
            // built from the regex pattern.
            if (context.PasswordRegex != null &&
                !string.IsNullOrEmpty(NewPassword) &&
                !Regex.IsMatch(NewPassword, context.PasswordRegex))
            {
                string specialWarning =
                context.PasswordRegexWarning
                ?? string.Format(CoreTerms.EditUser_Message_NewPasswordDontMutchRule, context.PasswordRegex);
                _validationErrors["NewPassword"] = new List<string>()
                {
                    specialWarning
                };
                RaiseErrorsChanged("NewPassword");
            }
            else if (!string.IsNullOrEmpty(NewPassword))
            {
                _validationErrors.Remove("NewPassword");
                RaiseErrorsChanged("NewPassword");
            }
        }

        /// <summary>
        /// Checks entered properties
        /// </summary>
        /// <param name="force">Force validation if true</param>
        private bool Validate(bool force = false)
        {
            // Without a password edit or a forced run the previous verdict is returned unchanged;
            // a full run clears every error first and rebuilds them.
            if (isDataChanged || force)
            {
                _validationErrors.Clear();
                // A new user must fill both fields, meet the strength rule and type matching
                // values; a stored user is checked for strength only when a new password was
                // typed.
                if (IsNewUser && SelectedUser != null)
                {
                    ValidateNonEmptyPassword();
                    ValidateNonEmptyVerifyPassword();
                    ValidateStrengthPassword();
                    ValidateVerifyPassword();
                }
                else
                {
                    if (!string.IsNullOrEmpty(NewPassword))
                    {
                        ValidateStrengthPassword();
                    }

                    ValidateVerifyPassword();
                }

                // An empty secret skips the TOTP check, so users without two-factor are not
                // blocked by it.
                if (!string.IsNullOrEmpty(TotpSecret))
                {
                    ValidateTotpSecret();
                }

                isValid = !HasErrors;
                isDataChanged = false;
            }

            return isValid;
        }

        /// <summary>
        /// Fills limits (only UI) for seleted user
        /// </summary>
        /// <param name="value">New restrictions name</param>
        private void FillLimits(string value)
        {
            // The restriction is matched by exact title; when no title matches, for example for
            // the localized "none" text, the three limits keep their previous values.
            var dataRestriction = context.Restrictions.FirstOrDefault(t => t.Title == value);

            if (dataRestriction != null)
            {
                // A positive limit is shown as its number and zero or a negative value as
                // "unlimited"; for example PerDay 5 shows "5" and PerDay 0 shows the unlimited
                // text.
                LimitPerDay = dataRestriction.PerDay > 0 ? dataRestriction.PerDay.ToString() : CoreTerms.Common_Text_Unlimited;
                LimitPerWeek = dataRestriction.PerWeek > 0 ? dataRestriction.PerWeek.ToString() : CoreTerms.Common_Text_Unlimited;
                LimitPerMonth = dataRestriction.PerMonth > 0 ? dataRestriction.PerMonth.ToString() : CoreTerms.Common_Text_Unlimited;
            }
        }

        /// <summary>
        /// Peforms search group by tipped text
        /// </summary>
        public void SearchGroup(string searchText)
        {
            if (NotMemberGroups != null)
            {
                // Filtering uses a case-sensitive substring match, so an empty search text keeps
                // every non-member group; the result is a new collection, so NotMemberGroups
                // itself is not changed.
                FoundGroups = new ObservableCollection<string>(NotMemberGroups.Where(g => g.Contains(searchText)).ToList());
            }
        }

        /// <summary>
        ///  Builds list of groups where user is not member
        /// </summary>
        private void GetNotMemberGroups(User user)
        {
            // The member list is copied from the selected user, and the non-member list is
            // refilled with every group in Groups whose name the user does not list; for example,
            // groups A, B and C with membership in B give non-members A and C.
            NotMemberGroups = new ObservableCollection<string>(Groups.Select(group => group.Name));
            UserGroups = new ObservableCollection<string>(SelectedUser.ListGroups);
            NotMemberGroups.Clear();
            foreach (GroupItem group in Groups)
            {
                if (!user.ListGroups.Contains(group.Name))
                {
                    NotMemberGroups.Add(group.Name);
                }
            }

            // The search results start out as the same collection instance as NotMemberGroups,
            // until the next SearchGroup call replaces them with a filtered copy.
            FoundGroups = NotMemberGroups;
        }

        /// <summary>
        ///  Removes group from user's group list
        /// </summary>
        private void RemoveGroupFromUser(object groupName)
        {
            // The group moves between the member and non-member lists, then
            // the search results are refreshed.
            NotMemberGroups.Add((string)groupName);
            // The command parameter must be the group name as a string; NotLastGroup is raised
            // because it depends on the member count, and the search is rerun so the returned
            // group appears in the results if it matches.
            UserGroups.Remove((string)groupName);
            OnNotifyPropertyChanged("NotLastGroup");
            SearchGroup(this.searchText);
        }

        /// <summary>
        ///  Adds group to user's group list
        /// </summary>
        private void AddUserToGroup(object groupName)
        {
            // Mirror of RemoveGroupFromUser: the name leaves the non-member list, joins the member
            // list, and the filtered results are rebuilt from the current search text.
            NotMemberGroups.Remove((string)groupName);
            UserGroups.Add((string)groupName);
            OnNotifyPropertyChanged("NotLastGroup");
            SearchGroup(this.searchText);
        }
    }
}

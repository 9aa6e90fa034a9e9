/*
 * Drives the dialog that creates a share for a document or folder, or edits an existing share
 * fetched by hash. The constructor branches on parameters.CreateNew. Create mode builds a Share
 * from the selected item and seeds the title, expiry and blackout range; edit mode starts
 * LoadShare, which fetches the share and copies its fields into the bindable properties. Save
 * validates those properties into _validationErrors, copies them back onto Share, calls the shares
 * service, then closes the dialog and asks the left bar to refresh its share list. Preferences
 * load once in the background and again on every PreferencesChangeRequested message, setting
 * IsLocal and the Language label.
 */
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Concrete.DialogsControls;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Mails;
using BrasaRio.Services.Models.Preferences;
using BrasaRio.Services.Models.Shares;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    /// <summary>
    /// The bindable copies (ShareTitle, ShareRecipient, SharePassword, ShareExpiryDate) are written
    /// back to Share only inside Save after validation passes, so Cancel leaves the Share object as
    /// it was loaded or built.
    /// </summary>
    public class EditShareViewModel : BaseDialogViewModel
    {
        /// <summary>
        /// Only LoadShare sets this, from the loaded recipient list; in create mode it keeps its
        /// default false, so OpenEmail sends nothing there.
        /// </summary>
        private bool isEmailValid;
        private readonly ICommandProvider commandProvider;
        private readonly IDialogsService dialogsService;
        private readonly ITabsService tabsService;
        private readonly ISharesService sharesService;
        private readonly IMailService mailService;
        private Preferences preferences;
        private readonly IPreferencesService preferencesService;
        private readonly IApplicationService applicationService;
        private readonly IContext context;

        #region Properties
        public string Title { get; }
        /// <summary>
        /// Auto-property behind the Share property; assigning it directly raises no change
        /// notification. SaveChanges and CopyToClipboard read the URL through it.
        /// </summary>
        public Share share { get; set; }
        /// <summary>
        /// Auto-property behind ButtonSaveName; assigning it directly skips the notification that
        /// ButtonSaveName raises.
        /// </summary>
        public string buttonSaveName { get; set; }

        /// <summary>
        /// Fixed for the dialog's lifetime; it selects the create or edit path in the constructor,
        /// SaveChanges and Validate.
        /// </summary>
        public bool CreateNew { get; }
        public bool EditMode => !CreateNew;

        public SecondaryBreadCrumbsViewModel SecondaryBreadCrumbsViewModel { get; set; }

        #endregion

        /// <summary>
        /// Holds the localized label text shown through TypeItem, not an ObjectType value.
        /// </summary>
        private string type { get; set; }


        /// <summary>
        /// parameters.Item is read only when CreateNew is true, and parameters.Share only when it
        /// is false.
        /// </summary>
        public EditShareViewModel(ICommandProvider commandProvider,
                                  IDialogsService dialogsService,
                                  ISharesService sharesService,
                                  IMailService mailService,
                                  IPreferencesService preferencesService,
                                  IMessageHub messageHub,
                                  IApplicationService applicationService,
                                  ITabsService tabsService,
                                  IContext context,
                                  SecondaryBreadCrumbsViewModel secondaryBreadCrumbsViewModel,
                                  SpinnerViewModel spinnerModel,
                                  BlockScreenViewModel blockScreenModel,
                                  EditShareParameters parameters,
                                  HelpHelper helpHelper)
        {
            this.commandProvider = commandProvider;
            this.dialogsService = dialogsService;
            this.sharesService = sharesService;
            this.mailService = mailService;
            this.preferencesService = preferencesService;
            this.applicationService = applicationService;
            this.tabsService = tabsService;
            this.context = context;
            isPlaceHolderShown = true;
            BlockScreenModel = blockScreenModel;
            SpinnerModel = spinnerModel;
            IsLocal = true;
            SecondaryBreadCrumbsViewModel = secondaryBreadCrumbsViewModel;
            // These limits apply until a branch below replaces them with 36 and 12; in edit mode
            // that happens only once LoadShare has finished.
            SecondaryBreadCrumbsViewModel.MaxLengthPath = 40;
            SecondaryBreadCrumbsViewModel.MaxLengthName = 12;
            Title = parameters.CreateNew
                        ? CoreTerms.EditShare_Title_CreateShare
                        : CoreTerms.EditShare_Title_EditShare;
            ButtonSaveName = parameters.CreateNew
                        ? CoreTerms.EditShare_Button_CreateShare
                        : CoreTerms.EditShare_Button_UpdateShare;
            CreateNew = parameters.CreateNew;
            // Create mode resets this to false further down, so read-only only has an effect when
            // editing; CanSaveChanges uses it to enable Save and Delete.
            IsReadOnly = parameters.IsReadOnly;
            HelpLink = helpHelper.GetHelpLink(HelpNamespace);

            if (CreateNew)
            {
                // The server id of the item is read from its "documentid" or "folderid" tag. If
                // the tag is missing, BrasarioId stays null.
                var idTagId = parameters.Item.Type == ObjectType.Document ? "documentid" : "folderid";
                var idTag = parameters.Item.Tags.FirstOrDefault(t => t.Id == idTagId);
                var brasarioId = idTag?.Value.ToString();

                // Only the id and shared object are filled in here; title, recipient, password and
                // expiry stay unset until Save copies them from the bindable properties.
                Share = new Share
                {
                    BrasarioId = brasarioId,
                    SharedObject = new SharedObjectDescriptor
                    {
                        Path = parameters.Item.Path,
                        Name = parameters.Item.Name,
                        IsAdminFolder = parameters.Item.IsAdminFolder
                    }
                };

                // With HasPassword set and UseOldPassword not set, Validate rejects the save until
                // SharePassword is non-empty.
                if (context.IsShareRequirePassword)
                {
                    Share.HasPassword = true;
                    IsPasswordMandatory = true;
                }

                SecondaryBreadCrumbsViewModel.MaxLengthPath = 36;
                SecondaryBreadCrumbsViewModel.MaxLengthName = 12;
                SecondaryBreadCrumbsViewModel.ListItem = Share.SharedObject;

                // Inside this branch parameters.CreateNew is true, so the title starts as the
                // item's name.
                ShareTitle = parameters.CreateNew ? parameters.Item.Name : Share.Title;

                // The ShareExpiryDate setter also runs ValidateDate. Example: ShareExpireMax 30
                // and now 1 March 10:00 give an expiry of 31 March 10:00, and the single blackout
                // range runs from 1 April 10:00 to DateTime.MaxValue. AddDays throws if the result
                // falls outside the DateTime range.
                ShareExpiryDate = DateTime.Now.AddDays(context.ShareExpireMax);
                var items = new List<KeyValuePair<DateTime, DateTime>>
                {
                    new KeyValuePair<DateTime, DateTime>(ShareExpiryDate.AddDays(1), DateTime.MaxValue)
                };
                BlackOutDates = items;

                // Drives the folder-specific parts of the view; only ObjectType.Folder counts as a
                // folder.
                IsFolder = parameters.Item.Type == ObjectType.Folder;

                // Any type other than Folder is labelled as a document.
                TypeItem = parameters.Item.Type != ObjectType.Folder
                    ? CoreTerms.EditShare_Label_Document
                    : CoreTerms.EditShare_Label_Folder;

                // In create mode there is no loaded share to check, so the date, share and save
                // flags start as valid.
                IsDateValid = true;
                IsShareValid = true;
                IsSaveValid = true;
                IsReadOnly = false;

            }
            else
            {

                // The save flag is set whether or not a share hash is present.
                IsSaveValid = true;

                // LoadShare is async void, so the constructor does not wait for it; IsViewValid is
                // set before the share data has arrived, and the fields fill in later.
                if (parameters.Share?.Hash != null)
                {
                    LoadShare(parameters.Share.Hash);
                    IsViewValid = true;
                }
                else
                {
                    // Without a hash there is nothing to load, so the dialog is closed at once;
                    // the commands below are still created.
                    dialogsService.CloseDialog(this);
                }
            }

            #region command Cancel
            // Closes without writing the bindable fields back to Share and without refreshing the
            // left bar.
            Cancel = commandProvider.CreateRelayCommand(o => dialogsService.CloseDialog(this));
            #endregion

            #region command Save
            // Enabled only while CanSaveChanges reports the dialog is not read-only.
            Save = commandProvider.CreateRelayCommand(o => CanSaveChanges(), async o =>
            {
                // Cleared first so a message left over from an earlier failed attempt disappears
                // when the user retries.
                HasError = false;
                // Validate refreshes every field error before returning, so a failed attempt shows
                // all missing fields at once.
                if (!IsViewValid || !Validate())
                    return;

                // Copying happens only after validation, so a rejected save leaves Share
                // unchanged.
                Share.Title = ShareTitle;
                Share.Recipient = ShareRecipient;
                Share.Password = SharePassword;
                Share.ExpiryDate = ShareExpiryDate;

                try
                {
                    // SaveChanges resets the busy flags in its finally block before any exception
                    // reaches the catch below.
                    await SaveChanges();
                }
                catch (Exception e)
                {
                    // On failure the dialog stays open with the error shown, and neither the
                    // result dialog nor the left-bar refresh is reached.
                    HasError = true;
                    ErrorMessage = e.Message;
                    return;
                }

                if (CreateNew)
                {
                    // A recipient string that passes the email list check gets a confirmation
                    // whose button sends the link by mail; otherwise only an information dialog
                    // with the title and URL is shown.
                    if (MailValidationHelper.IsValidEmailList(Share.Recipient))
                        dialogsService.Open(Dialog.LogoConfirmation,
                            new ConfirmationParameters()
                            {
                                Title = CoreTerms.EditShare_Title_CreateShare,
                                Text = string.Format(CoreTerms.EditShare_Message_HasBeenShared, Share.Title, Share.Url),
                                ButtonText = CoreTerms.EditShare_Button_SendEmail,
                                ButtonCloseText = CoreTerms.Common_Button_Close,
                                ConfirmCallback = async () => { await SendEmail(); }
                            });
                    else
                    {
                        dialogsService.Open(Dialog.LogoInformation,
                            new InformationParameters
                            {
                                Title = CoreTerms.EditShare_Title_CreateShare,
                                Text = string.Format(CoreTerms.EditShare_Message_HasBeenShared, Share.Title, Share.Url),
                                ButtonText = CoreTerms.Common_Button_Close
                            });
                    }
                }

                // Reached after every successful save in both modes, so the share list in the left
                // bar reflects the new or changed share.
                dialogsService.CloseDialog(this);
                messageHub.Publish(new LeftBarUpdateRequest
                {
                    Collection = LeftBarCollection.Shares
                });
            });
            #endregion

            #region command Delete
            // Shares its enable rule with Save; nothing is removed until the user confirms in the
            // dialog opened here.
            Delete = commandProvider.CreateRelayCommand(o => CanSaveChanges(), o =>
            {
                dialogsService.Open(Dialog.LogoConfirmation,
                new ConfirmationParameters()
                {
                    Title = (string.Format(CoreTerms.EditShare_Title_DeleteShare, Share.Title)),
                    Text = CoreTerms.EditShare_Message_DeletingThisShareWillMakeUnavailable,
                    ButtonText = CoreTerms.Common_Button_Delete,
                    ButtonCloseText = CoreTerms.Common_Button_No,
                    ConfirmCallback = async () =>
                    {
                        // If Remove throws, the left-bar refresh and the close below are skipped.
                        await DeleteShare();
                        messageHub.Publish(new LeftBarUpdateRequest
                        {
                            Collection = LeftBarCollection.Shares
                        });
                        dialogsService.CloseDialog(this);
                    }
                });
            });
            #endregion

            #region command OpenEmail
            // Always enabled, but it sends only when IsEmailValid is true, which only LoadShare
            // can set.
            OpenEmail = commandProvider.CreateRelayCommand(o => true, async o =>
            {
                if (IsEmailValid)
                    await SendEmail();
            });
            #endregion

            #region command CopyToClipboard
            CopyToClipboard = commandProvider.CreateRelayCommand(o => true, o =>
            {
                // Copies the URL already stored on the share; in create mode that URL is set only
                // after sharesService.Create returns.
                applicationService.CopyShareLinkToClipboard(share.Url);
                dialogsService.Open(Dialog.LogoInformation,
                            new InformationParameters
                            {
                                Title = CoreTerms.EditShare_Title_TheLinkHasBeenCopiedToTheClipboard,
                                Text = CoreTerms.EditShare_Message_YouCanNowSendTheLink,
                                ButtonText = CoreTerms.Common_Button_OK
                            });
            });
            #endregion

            #region command Show
            Show = commandProvider.CreateRelayCommand(o => true, o =>
            {
                // Opens the shared object's folder path in the currently active tab, passing along
                // whether it is an admin folder, then closes this dialog.
                messageHub.Publish(new ShowFolderRequested
                {
                    TabId = tabsService.ActiveTabId.Value,
                    Folder = new ObjectDescriptor
                    {
                        Path = Share.SharedObject.Path
                    },
                    IsAdmin = Share.SharedObject.IsAdminFolder
                });
                dialogsService.CloseDialog(this);
            });
            #endregion

            #region command ChangePasswordCommand
            // Enabled only when the share has a password. Clearing UseOldPassword makes Validate
            // require a new SharePassword, and hiding the button stops it being pressed again.
            ChangePasswordCommand = commandProvider.CreateRelayCommand(o => Share?.HasPassword == true, o =>
            {
                Share.UseOldPassword = false;
                DisplayChangePassswordButton = false;
            });
            #endregion

            // Runs without being awaited, so IsLocal keeps its constructor value of true until the
            // preferences arrive.
            Task.Run(async () => { await LoadPreferences(); });

            // Reloads the preferences each time a PreferencesChangeRequested message is published
            // while the dialog is alive.
            IDisposable loadPreferencesMessageSubscription =
                messageHub.Messages<CommonChangeRequest>().Where(m => m.Action == CommonAction.PreferencesChangeRequested)
                    .Subscribe(async m =>
                    {
                        await LoadPreferences();
                    });

            // Passes the subscription to the base class's RegisterForDispose along with the view
            // model's other disposables.
            RegisterForDispose(loadPreferencesMessageSubscription);
        }

        public BlockScreenViewModel BlockScreenModel { get; set; }
        /// <summary>
        /// SaveChanges changes this label while a save is running and restores the create or update
        /// label in its finally block.
        /// </summary>
        public string ButtonSaveName
        {
            get { return buttonSaveName; }
            set
            {
                buttonSaveName = value;
                OnNotifyPropertyChanged("ButtonSaveName");
            }
        }
        public SpinnerViewModel SpinnerModel { get; set; }
        public string ShareTitle
        {
            get { return shareTitle; }
            set
            {
                shareTitle = value;
                OnNotifyPropertyChanged("ShareTitle");
            }
        }

        public string Language
        {
            get => language;
            set
            {
                language = value;
                OnNotifyPropertyChanged("Language");
            }
        }

        /// <summary>
        /// The setter repeats the empty-recipient rule from Validate, so the error appears or
        /// clears as soon as the value changes; it checks only for empty text, not email format.
        /// </summary>
        public string ShareRecipient
        {
            get => shareRecipient;
            set
            {

                shareRecipient = value;

                if (string.IsNullOrEmpty(ShareRecipient))
                {
                    _validationErrors["ShareRecipient"] = new List<string>() { CoreTerms.EditShare_Message_RecipientsIsRequired };
                    RaiseErrorsChanged("ShareRecipient");
                }
                else
                {
                    _validationErrors.Remove("ShareRecipient");
                    RaiseErrorsChanged("ShareRecipient");
                }

                OnNotifyPropertyChanged("ShareRecipient");
            }
        }

        private bool isPlaceHolderShown;
        private string shareTitle;
        private string language;
        private string shareRecipient;

        public string SharePassword
        {
            get { return sharePassword; }
            set
            {
                sharePassword = value;
                OnNotifyPropertyChanged("SharePassword");
            }
        }

        /// <summary>
        /// The setter calls ValidateDate, so IsDateValid and ErrorDateMessage follow every change
        /// of the date.
        /// </summary>
        public DateTime ShareExpiryDate
        {
            get { return shareExpiryDate; }
            set
            {
                shareExpiryDate = value;
                OnNotifyPropertyChanged("ShareExpiryDate");
                ValidateDate();
            }
        }

        /// <summary>
        /// Each pair holds the start and end of one blocked date range; create mode sets a single
        /// range beginning the day after the default expiry.
        /// </summary>
        public List<KeyValuePair<DateTime, DateTime>> BlackOutDates
        {
            get { return blackOutDates; }
            set
            {
                blackOutDates = value;
                OnNotifyPropertyChanged("BlackOutDates");
            }
        }


        /// <summary>
        /// A Local date format selects the local language label; any other format selects the
        /// international one.
        /// </summary>
        private async Task LoadPreferences()
        {

            var preferences = await preferencesService.Load();

            IsLocal = preferences.DateFormat == DateFormatType.Local;

            Language = IsLocal ? CoreTerms.EditShare_Label_Language : CoreTerms.EditShare_Label_IntLanguage;

        }
        /// <summary>
        /// Shared enable rule for the Save and Delete commands.
        /// </summary>
        private bool CanSaveChanges()
        {
            return !IsReadOnly;
        }
        /// <summary>
        /// Both busy indicators are raised for the service call. In create mode the spinner is
        /// lowered as soon as the URL returns, while the screen stays blocked during the clipboard
        /// copy. The finally block lowers both and restores the button label even when the service
        /// throws, and the exception then reaches Save.
        /// </summary>
        private async Task SaveChanges()
        {
            SpinnerModel.IsBusy = true;
            BlockScreenModel.IsBusy = true;
            try
            {
                if (CreateNew)
                {
                    ButtonSaveName = CoreTerms.EditShare_Button_CreateShare;
                    // The service returns the new share's URL, which the success dialogs and
                    // CopyToClipboard use later.
                    Share.Url = await sharesService.Create(Share);
                    SpinnerModel.IsBusy = false;
                    ButtonSaveName = CoreTerms.EditShare_Button_CopingToClipboard;
                    applicationService.CopyShareLinkToClipboard(share.Url);
                }
                else
                {
                    ButtonSaveName = CoreTerms.EditShare_Button_UpdateShare;
                    await sharesService.Save(Share);
                }
            }
            finally
            {
                SpinnerModel.IsBusy = false;
                BlockScreenModel.IsBusy = false;
                ButtonSaveName = CreateNew ? CoreTerms.EditShare_Button_CreateShare : CoreTerms.EditShare_Button_UpdateShare;
            }
        }
        private async Task DeleteShare()
        {
            await sharesService.Remove(Share);
        }
        /// <summary>
        /// The formatted body receives the title, the URL, the expiry as a long date in the current
        /// culture, and the URL again. The whole recipient string goes in as a single To entry.
        /// </summary>
        private async Task SendEmail()
        {
            var mail = new Mail
            {
                Body = string.Format(CoreTerms.EditShare_Message_HasBeenSharedWith,
                        Share.Title, Share.Url, Share.ExpiryDate.ToLongDateString(), Share.Url),
                Subject = CoreTerms.EditShare_Label_BrasaRioShare,
                To = new List<string> { Share.Recipient }
            };
            await mailService.Send(mail);
        }
        /// <summary>
        /// Runs as async void from the constructor. Any exception from loading or from copying the
        /// fields closes the dialog instead of reaching the caller.
        /// </summary>
        private async void LoadShare(string hash)
        {

            try
            {
                Share = await sharesService.Load(hash);

                // A share whose object is gone is still shown, with an error message, so the
                // remaining fields are filled in as well.
                if (Share.SharedObject == null)
                {
                    IsShareValid = false;
                    ErrorShareMessage = CoreTerms.EditShare_Message_TheShareCannotBeFound;
                }
                else
                {
                    IsShareValid = true;

                    TypeItem = Share.SharedObject.Type == ObjectType.Folder
                        ? CoreTerms.EditShare_Label_Folder
                        : CoreTerms.EditShare_Label_Document;

                    IsFolder = Share.SharedObject.Type == ObjectType.Folder;
                }

                // A protected share keeps its existing password by default; ChangePasswordCommand
                // can switch that off. Its can-execute state is refreshed here because Share was
                // not yet loaded when the command was created.
                if (Share.HasPassword)
                {
                    Share.UseOldPassword = true;
                    DisplayChangePassswordButton = true;

                    ChangePasswordCommand.RaiseCanExecuteChanged();
                }

                SecondaryBreadCrumbsViewModel.MaxLengthPath = 36;
                SecondaryBreadCrumbsViewModel.MaxLengthName = 12;
                SecondaryBreadCrumbsViewModel.ListItem = Share.SharedObject;

                // LoadShare is called only from the edit branch, so EditMode is true here; the
                // email list check decides whether OpenEmail may send.
                IsEmailValid = EditMode && Share?.Recipient != null && MailValidationHelper.IsValidEmailList(Share.Recipient);

                // Copying into the bindable properties runs their setters, so the recipient check
                // and the date check are applied to the loaded values.
                ShareTitle = Share.Title;
                ShareRecipient = Share.Recipient;
                SharePassword = Share.Password;
                ShareExpiryDate = Share.ExpiryDate;

                ValidateDate();
            }
            catch (Exception)
            {
                dialogsService.CloseDialog(this);
            }
        }


        /// <summary>
        /// Compares against midnight today, so an expiry earlier on the current day still counts as
        /// valid. The message appends the date in invariant format, with a two-digit day, the
        /// English month name and a four-digit year.
        /// </summary>
        private void ValidateDate()
        {
            if (ShareExpiryDate < DateTime.Today)
            {
                IsDateValid = false;
                ErrorDateMessage = CoreTerms.EditShare_Label_Expired +
                                   ShareExpiryDate.ToString("dd MMMM yyyy", CultureInfo.InvariantCulture);
            }
            else
            {
                IsDateValid = true;
            }
        }

        /// <summary>
        /// Notifies the view when a share is built or loaded, so bindings to its nested fields
        /// refresh.
        /// </summary>
        public Share Share
        {
            get { return share; }
            set
            {
                share = value;
                OnNotifyPropertyChanged("Share");
            }
        }

        public string TypeItem
        {
            get { return type; }
            set
            {
                type = value;
                OnNotifyPropertyChanged("TypeItem");
            }
        }

        private DateTime shareExpiryDate;
        private List<KeyValuePair<DateTime, DateTime>> blackOutDates;
        public bool isDateValid;
        public bool isFolder;
        public bool isShareValid;
        private bool isPasswordMandatory;
        private string sharePassword;
        private string errorDateMessage;
        private string errorShareMessage;
        private bool isLocal;
        private bool isViewValid;
        private bool displayChangePassswordButton;

        /// <summary>
        /// Each check either stores a single message under the property's name or removes that
        /// entry, and raises ErrorsChanged either way. The result depends on HasErrors over the
        /// whole dictionary, which the ShareRecipient setter also writes to.
        /// </summary>
        private bool Validate()
        {

            if (string.IsNullOrEmpty(ShareTitle))
            {
                _validationErrors["ShareTitle"] = new List<string>() { CoreTerms.EditShare_Message_TitleIsRequired };
                RaiseErrorsChanged("ShareTitle");
            }
            else
            {
                _validationErrors.Remove("ShareTitle");
                RaiseErrorsChanged("ShareTitle");
            }

            if (string.IsNullOrEmpty(ShareRecipient))
            {
                _validationErrors["ShareRecipient"] = new List<string>() { CoreTerms.EditShare_Message_RecipientsIsRequired };
                RaiseErrorsChanged("ShareRecipient");
            }
            else
            {
                System.Console.WriteLine("validationErrors.Count = " + _validationErrors.Count + "  ShareRecipient " + ShareRecipient);
                _validationErrors.Remove("ShareRecipient");
                RaiseErrorsChanged("ShareRecipient");
            }

            // A password is required only when the share has one, no new password was typed, and
            // the old password is not being kept.
            if (Share.HasPassword && string.IsNullOrEmpty(SharePassword) && !share.UseOldPassword)
            {
                _validationErrors["SharePassword"] = new List<string>() { CoreTerms.Common_Error_PasswordIsRequired };
                RaiseErrorsChanged("SharePassword");
            }
            else
            {
                _validationErrors.Remove("SharePassword");
                RaiseErrorsChanged("SharePassword");
            }

            if (CreateNew)
            {
                // The expiry date at midnight is compared with the current time, so in create mode
                // any expiry on the current day counts as earlier than now. Example: at 14:00, an
                // expiry today at 18:00 becomes today 00:00 and is rejected. Only tomorrow or
                // later passes, unlike ValidateDate, which accepts today.
                if (ShareExpiryDate.Date.CompareTo(DateTime.Now) < 0)
                {
                    _validationErrors["ShareExpiryDate"] = new List<string>() { CoreTerms.EditShare_Message_ExpiryDateCantBeEarlierToday };
                    RaiseErrorsChanged("ShareExpiryDate");
                }
                else
                {
                    _validationErrors.Remove("ShareExpiryDate");
                    RaiseErrorsChanged("ShareExpiryDate");
                }
            }

            return !HasErrors;
        }

        /// <summary>
        /// Notifies the view so the send-email control can follow the result of the recipient check
        /// in LoadShare.
        /// </summary>
        public bool IsEmailValid
        {
            get { return isEmailValid; }
            set
            {
                isEmailValid = value;
                OnNotifyPropertyChanged("IsEmailValid");
            }
        }
        /// <summary>
        /// Set by ValidateDate; when false, ErrorDateMessage holds the expired date text.
        /// </summary>
        public bool IsDateValid
        {
            get { return isDateValid; }
            set
            {
                isDateValid = value;
                OnNotifyPropertyChanged("IsDateValid");
            }
        }

        public bool IsFolder
        {
            get { return isFolder; }
            set
            {
                isFolder = value;
                OnNotifyPropertyChanged("IsFolder");
            }
        }

        /// <summary>
        /// False only when a loaded share has no shared object, in which case ErrorShareMessage
        /// explains why.
        /// </summary>
        public bool IsShareValid
        {
            get { return isShareValid; }
            set
            {
                isShareValid = value;
                OnNotifyPropertyChanged("IsShareValid");
            }
        }

        /// <summary>
        /// Set only in create mode, when the context requires every new share to have a password.
        /// </summary>
        public bool IsPasswordMandatory
        {
            get { return isPasswordMandatory; }
            set
            {
                isPasswordMandatory = value;
                OnNotifyPropertyChanged("IsPasswordMandatory");
            }
        }

        public string ErrorDateMessage
        {
            get { return errorDateMessage; }
            set
            {
                errorDateMessage = value;
                OnNotifyPropertyChanged("ErrorDateMessage");
            }
        }

        public string ErrorShareMessage
        {
            get { return errorShareMessage; }
            set
            {
                errorShareMessage = value;
                OnNotifyPropertyChanged("ErrorShareMessage");
            }
        }

        /// <summary>
        /// True when the preferences use the local date format; it also starts as true in the
        /// constructor until the preferences load.
        /// </summary>
        public bool IsLocal
        {
            get { return isLocal; }
            set
            {
                isLocal = value;
                OnNotifyPropertyChanged("IsLocal");
            }
        }

        public ICommand Save { get; }
        public ICommand Cancel { get; }
        public ICommand Delete { get; }
        public ICommand Show { get; }
        public ICommand OpenEmail { get; }
        public ICommand CopyToClipboard { get; }
        /// <summary>
        /// Save stops before validating unless this is true; the constructor sets it only in edit
        /// mode when a hash is present.
        /// </summary>
        public bool IsViewValid
        {
            get { return isViewValid; }
            set
            {
                isViewValid = value;
                OnNotifyPropertyChanged("IsViewValid");
            }
        }

        /// <summary>
        /// Shown by LoadShare for a password-protected share and hidden again once
        /// ChangePasswordCommand runs.
        /// </summary>
        public bool DisplayChangePassswordButton
        {
            get { return displayChangePassswordButton; }
            set
            {
                displayChangePassswordButton = value;
                OnNotifyPropertyChanged("DisplayChangePassswordButton");
            }
        }

        public IRelayCommand ChangePasswordCommand { get; }
        private bool hasError;
        /// <summary>
        /// Set with ErrorMessage when SaveChanges throws, and cleared at the start of each Save.
        /// </summary>
        public bool HasError
        {
            get { return hasError; }
            set
            {
                hasError = value;
                OnNotifyPropertyChanged("HasError");
            }
        }

        private string errorMessage;
        public string ErrorMessage
        {
            get { return errorMessage; }
            set
            {
                errorMessage = value;
                OnNotifyPropertyChanged("ErrorMessage");
            }
        }

        /// <summary>
        /// Private, so the view can't change it; after construction it is false in create mode and
        /// parameters.IsReadOnly in edit mode.
        /// </summary>
        private bool IsReadOnly { get; set; }
        /// <summary>
        /// Key passed to the help helper to build HelpLink.
        /// </summary>
        public const string HelpNamespace = "EditShare";

        private bool isSaveValid;
        /// <summary>
        /// Set to true on both constructor paths; nothing else in this class changes it.
        /// </summary>
        public bool IsSaveValid
        {
            get { return isSaveValid; }
            set
            {
                isSaveValid = value;
                OnNotifyPropertyChanged("IsSaveValid");
            }
        }
    }
}

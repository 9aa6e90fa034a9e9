/*
 * Backs a dialog that edits the SMTP settings used for email notifications. The constructor wires
 * the commands and seeds the defaults, then starts an asynchronous load that copies the stored
 * configuration into the bindable properties. Each property setter stores its field and raises
 * change notification, and a few setters also recompute dependent flags. Save runs Validate, which
 * records per-property errors in the base class's _validationErrors and raises ErrorsChanged. Only
 * when no errors remain does it build an EmailConfiguration from the current values, persist it
 * and close the dialog. Send builds the same snapshot and asks the service to test it, and both
 * operations clear the spinner and block-screen busy flags in a finally block.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts.Administration;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models.Administration.Email;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class EmailServerConfigurationViewModel : BaseDialogViewModel
    {
        /// <summary>
        /// Shared by the live check in SendTestEmailTo and by Validate. It is always matched
        /// case-insensitively with a 250 ms timeout, and past that timeout Regex.IsMatch throws
        /// RegexMatchTimeoutException instead of returning false. A value with no @ can never
        /// match.
        /// </summary>
        private const string EmailRegex =
            @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-0-9a-z]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$";

        private readonly IDialogsService dialogsService;
        private readonly IEmailConfigurationService emailConfigurationService;

        /// <summary>
        /// Holds the configuration returned by the service and is only assigned in
        /// LoadConfiguration. Saving and testing never modify it; CreateConfiguration builds a new
        /// object from the properties each time.
        /// </summary>
        private EmailConfiguration configuration;

        private string buttonSaveName;
        private List<int> portsList;
        private bool isEnableEmailNotifications;
        private string smtpServer;
        private int port;
        private string emailMessage;
        private EncryptionType encryption;
        private bool isEnableAuthentification;
        /// <summary>
        /// Derived flag that is true only when notifications and authentication are both on. Both
        /// source setters recompute it, so it is not meant to be set independently.
        /// </summary>
        private bool isEnableEmailAndAuthentification;
        private string username;
        private string password;
        private string emailAddress;
        private string name;
        private bool isShowAllRecipientsOfEmailAsCc;
        private string sendTestEmailTo;
        private bool isEmailValid;

        public string ButtonSaveName
        {
            get => buttonSaveName;
            set
            {
                buttonSaveName = value;
                OnNotifyPropertyChanged(nameof(ButtonSaveName));
            }
        }

        public List<int> PortsList
        {
            get => portsList;
            set
            {
                portsList = value;
                OnNotifyPropertyChanged(nameof(PortsList));
            }
        }

        public bool IsEnableEmailNotifications
        {
            get => isEnableEmailNotifications;
            set
            {
                isEnableEmailNotifications = value;

                // Recomputes the combined flag whenever notifications change. For example,
                // notifications true and authentication false gives false.
                IsEnableEmailAndAuthentification = IsEnableAuthentification && IsEnableEmailNotifications;
                OnNotifyPropertyChanged(nameof(IsEnableEmailAndAuthentification));
                OnNotifyPropertyChanged(nameof(IsEnableEmailNotifications));
            }
        }

        public string SmtpServer
        {
            get => smtpServer;
            set
            {
                smtpServer = value;
                OnNotifyPropertyChanged(nameof(SmtpServer));
            }
        }

        public int Port
        {
            get => port;
            set
            {
                port = value;
                OnNotifyPropertyChanged(nameof(Port));
            }
        }

        public string EmailMessage
        {
            get => emailMessage;
            set
            {
                emailMessage = value;
                OnNotifyPropertyChanged(nameof(EmailMessage));
            }
        }

        public EncryptionType Encryption
        {
            get => encryption;
            set
            {
                encryption = value;
                OnNotifyPropertyChanged(nameof(Encryption));
            }
        }

        public bool IsEnableAuthentification
        {
            get => isEnableAuthentification;
            set
            {
                isEnableAuthentification = value;

                // Writes the backing field instead of the property, so the notification for the
                // combined flag is raised explicitly on the next line.
                isEnableEmailAndAuthentification = IsEnableAuthentification && IsEnableEmailNotifications;
                OnNotifyPropertyChanged(nameof(IsEnableEmailAndAuthentification));
                OnNotifyPropertyChanged(nameof(IsEnableAuthentification));
            }
        }

        public bool IsEnableEmailAndAuthentification
        {
            get => isEnableEmailAndAuthentification;
            set
            {
                isEnableEmailAndAuthentification = value;
                OnNotifyPropertyChanged(nameof(IsEnableEmailAndAuthentification));
            }
        }

        public string Username
        {
            get => username;
            set
            {
                username = value;
                OnNotifyPropertyChanged(nameof(Username));
            }
        }

        public string Password
        {
            get => password;
            set
            {
                password = value;
                OnNotifyPropertyChanged(nameof(Password));
            }
        }

        public string EmailAddress
        {
            get => emailAddress;
            set
            {
                emailAddress = value;
                OnNotifyPropertyChanged(nameof(EmailAddress));
            }
        }

        public string Name
        {
            get => name;
            set
            {
                name = value;
                OnNotifyPropertyChanged(nameof(Name));
            }
        }

        public bool IsShowAllRecipientsOfEmailAsCc
        {
            get => isShowAllRecipientsOfEmailAsCc;
            set
            {
                isShowAllRecipientsOfEmailAsCc = value;
                OnNotifyPropertyChanged(nameof(IsShowAllRecipientsOfEmailAsCc));
            }
        }

        public string SendTestEmailTo
        {
            get => sendTestEmailTo;
            set
            {
                sendTestEmailTo = value;
                if (sendTestEmailTo != null)
                {
                    // IsEmailValid is recomputed on every edit of the test address, so the Send
                    // button can follow the text as it is typed.
                    IsEmailValid = Regex.IsMatch(sendTestEmailTo, EmailRegex, RegexOptions.IgnoreCase, new System.TimeSpan(0, 0, 0, 0, 250));
                }
                else
                {
                    // A null address skips the regex, because Regex.IsMatch throws
                    // ArgumentNullException on null input. It happens when the loaded
                    // configuration has no test address.
                    IsEmailValid = false;
                }
                OnNotifyPropertyChanged(nameof(IsEmailValid));
                OnNotifyPropertyChanged(nameof(SendTestEmailTo));
            }
        }

        public bool IsEmailValid
        {
            get => isEmailValid;
            set
            {
                isEmailValid = value;
                OnNotifyPropertyChanged(nameof(IsEmailValid));
            }
        }

        /// <summary>
        /// All four commands are assigned once in the constructor and are not replaced afterwards.
        /// </summary>
        public ICommand Save { get; set; }
        public ICommand Cancel { get; set; }
        public ICommand Send { get; set; }
        public ICommand EmailChangeCommand { get; set; }

        // Components
        public BlockScreenViewModel BlockScreenModel { get; set; }
        public SpinnerViewModel SpinnerModel { get; set; }

        /// <summary>
        /// The property values stay at their defaults until the awaited Load in LoadConfiguration
        /// completes. LoadConfiguration is async void, so the constructor returns at its first
        /// await, and a failure while loading is not reported back to whoever created the view
        /// model.
        /// </summary>
        public EmailServerConfigurationViewModel(
            ICommandProvider commandProvider,
            IDialogsService dialogsService,
            IEmailConfigurationService emailConfigurationService,
            BlockScreenViewModel blockScreenModel,
            SpinnerViewModel spinnerModel)
        {
            this.dialogsService = dialogsService;
            this.emailConfigurationService = emailConfigurationService;

            ButtonSaveName = CoreTerms.Common_Button_Save;
            BlockScreenModel = blockScreenModel;
            SpinnerModel = spinnerModel;

            // SaveConfiguration is async void, so the command returns before the save finishes;
            // the busy flags and button text show the progress.
            Save = commandProvider.CreateRelayCommand(a => { SaveConfiguration(); });
            Cancel = commandProvider.CreateRelayCommand(a => { dialogsService.CloseDialog(this); });
            // Only resets IsEmailValid to false; the next assignment to SendTestEmailTo computes
            // it again from the regex.
            EmailChangeCommand = commandProvider.CreateRelayCommand(a => { SetEmailEnable(); });
            EmailMessage = CoreTerms.EmailServerConfiguration_Message_EmailMessageProgressDisplayedHere;
            // Offered as choices only; Port itself is not restricted to these three values.
            PortsList = new List<int> { 25, 465, 587 };

            // The test uses the current, possibly unsaved values and does not run Validate first.
            // The service reports problems by throwing ValidationException.
            Send = commandProvider.CreateRelayCommand(async a =>
            {
                SpinnerModel.IsBusy = true;
                BlockScreenModel.IsBusy = true;
                try
                {
                    EmailMessage = CoreTerms.EmailServerConfiguration_Message_EmailMessageTesting;
                    try
                    {
                        // Built inside the inner try so that the status message already reads
                        // "testing" before the configuration is sent.
                        var config = CreateConfiguration();
                        await emailConfigurationService.Test(config);
                        EmailMessage = CoreTerms.EmailServerConfiguration_Message_EmailMessageEnSent;
                    }
                    catch (ValidationException exception)
                    {
                        // Only ValidationException is turned into a message. Any other exception
                        // propagates after the finally block has cleared both busy flags.
                        EmailMessage = exception.Message;
                    }
                }
                finally
                {
                    SpinnerModel.IsBusy = false;
                    BlockScreenModel.IsBusy = false;
                }
            });

            LoadConfiguration();
        }

        /// <summary>
        /// Copies every stored field through its property setter, so each change is notified.
        /// IsEnableAuthentification comes after IsEnableEmailNotifications, so the combined flag is
        /// correct once both are set. SendTestEmailTo is assigned last, so IsEmailValid reflects
        /// the loaded address.
        /// </summary>
        private async void LoadConfiguration()
        {
            configuration = await emailConfigurationService.Load();
            IsEnableEmailNotifications = configuration.EnableEmailNotifications;
            SmtpServer = configuration.SmtpServer;
            Port = configuration.Port;
            Encryption = configuration.Encryption;
            IsEnableAuthentification = configuration.EnableAuthentification;
            Username = configuration.Username;
            Password = configuration.Password;
            EmailAddress = configuration.EmailAddress;
            Name = configuration.Name;
            IsShowAllRecipientsOfEmailAsCc = configuration.ShowAllRecipients;
            SendTestEmailTo = configuration.TestEmailAddress;
        }

        /// <summary>
        /// Invalidates the test address until SendTestEmailTo is assigned again.
        /// </summary>
        private void SetEmailEnable()
        {
            IsEmailValid = false;
        }

        /// <summary>
        /// The Save button shows the saving label while this runs. The dialog closes only when
        /// validation passes and the service save completes without throwing. If validation fails,
        /// the dialog stays open with the errors displayed. The finally block restores the button
        /// text and busy flags on every path.
        /// </summary>
        private async void SaveConfiguration()
        {
            SpinnerModel.IsBusy = true;
            BlockScreenModel.IsBusy = true;
            ButtonSaveName = CoreTerms.Common_Button_Saving;
            try
            {
                if (Validate())
                {
                    var newConfiguration = CreateConfiguration();
                    await emailConfigurationService.Save(newConfiguration);
                    dialogsService.CloseDialog(this);
                }
            }
            finally
            {
                SpinnerModel.IsBusy = false;
                BlockScreenModel.IsBusy = false;
                ButtonSaveName = CoreTerms.Common_Button_Save;
            }
        }

        /// <summary>
        /// Produces a fresh snapshot of every bound value, including the password and the test
        /// address, for both saving and testing.
        /// </summary>
        private EmailConfiguration CreateConfiguration()
        {
            return new EmailConfiguration
            {
                EnableEmailNotifications = IsEnableEmailNotifications,
                SmtpServer = SmtpServer,
                Port = Port,
                Encryption = Encryption,
                EnableAuthentification = IsEnableAuthentification,
                Username = Username,
                Password = Password,
                EmailAddress = EmailAddress,
                Name = Name,
                ShowAllRecipients = IsShowAllRecipientsOfEmailAsCc,
                TestEmailAddress = SendTestEmailTo
            };
        }

        /// <summary>
        /// Each rule either stores a single-message list under the property name or removes that
        /// entry, then raises ErrorsChanged so bound controls refresh. The result comes from the
        /// base class's HasErrors rather than from the checks made here.
        /// </summary>
        private bool Validate()
        {
            // With notifications off, every field's previous error is cleared and validation
            // succeeds without checking anything. The remaining values are then saved as they
            // stand.
            if (!IsEnableEmailNotifications)
            {
                _validationErrors.Remove(nameof(SmtpServer));
                RaiseErrorsChanged(nameof(SmtpServer));
                _validationErrors.Remove(nameof(Port));
                RaiseErrorsChanged(nameof(Port));
                _validationErrors.Remove(nameof(Encryption));
                RaiseErrorsChanged(nameof(Encryption));
                _validationErrors.Remove(nameof(Username));
                RaiseErrorsChanged(nameof(Username));
                _validationErrors.Remove(nameof(Password));
                RaiseErrorsChanged(nameof(Password));
                _validationErrors.Remove(nameof(EmailAddress));
                RaiseErrorsChanged(nameof(EmailAddress));
                _validationErrors.Remove(nameof(Name));
                RaiseErrorsChanged(nameof(Name));
                _validationErrors.Remove(nameof(SendTestEmailTo));
                RaiseErrorsChanged(nameof(SendTestEmailTo));

                return true;
            }

            // Only null or empty text fails; text made only of spaces passes.
            if (string.IsNullOrEmpty(SmtpServer))
            {
                _validationErrors[nameof(SmtpServer)] = new List<string>
                {
                    CoreTerms.EmailServerConfiguration_Error_SmtpIsRequired
                };
                RaiseErrorsChanged(nameof(SmtpServer));
            }
            else
            {
                _validationErrors.Remove(nameof(SmtpServer));
                RaiseErrorsChanged(nameof(SmtpServer));
            }

            if (string.IsNullOrEmpty(Port.ToString()))
            {
                _validationErrors[nameof(Port)] = new List<string>
                {
                    CoreTerms.EmailServerConfiguration_Error_PortIsRequired
                };
                RaiseErrorsChanged(nameof(Port));
            }
            else
            {
                _validationErrors.Remove(nameof(Port));
                RaiseErrorsChanged(nameof(Port));
            }

            if (string.IsNullOrEmpty(Encryption.ToString()))
            {
                _validationErrors[nameof(Encryption)] = new List<string>
                {
                    CoreTerms.EmailServerConfiguration_Error_EncryptionIsRequired
                };
                RaiseErrorsChanged(nameof(Encryption));
            }
            else
            {
                _validationErrors.Remove(nameof(Encryption));
                RaiseErrorsChanged(nameof(Encryption));
            }

            // Username and password are required only while authentication is on. Turning
            // authentication off clears any earlier error on both fields at the next validation.
            if (IsEnableAuthentification && string.IsNullOrEmpty(Username))
            {
                _validationErrors[nameof(Username)] = new List<string>
                {
                    CoreTerms.EmailServerConfiguration_Error_UsernameIsRequired
                };
                RaiseErrorsChanged(nameof(Username));
            }
            else
            {
                _validationErrors.Remove(nameof(Username));
                RaiseErrorsChanged(nameof(Username));
            }

            if (IsEnableAuthentification && string.IsNullOrEmpty(Password))
            {
                _validationErrors[nameof(Password)] = new List<string>
                {
                    CoreTerms.Common_Error_PasswordIsRequired
                };
                RaiseErrorsChanged(nameof(Password));
            }
            else
            {
                _validationErrors.Remove(nameof(Password));
                RaiseErrorsChanged(nameof(Password));
            }

            // Presence is checked before format, so an empty address gets the "required" message
            // rather than the "not valid" one.
            if (string.IsNullOrEmpty(EmailAddress))
            {
                _validationErrors[nameof(EmailAddress)] = new List<string>
                {
                    CoreTerms.EmailServerConfiguration_Error_EmailRequired
                };
                RaiseErrorsChanged(nameof(EmailAddress));
            }
            else if (!Regex.IsMatch(EmailAddress, EmailRegex, RegexOptions.IgnoreCase, new System.TimeSpan(0, 0, 0, 0, 250)))
            {
                _validationErrors[nameof(EmailAddress)] = new List<string>
                {
                    CoreTerms.EmailServerConfiguration_Error_EmailNotValid
                };
                RaiseErrorsChanged(nameof(EmailAddress));
            }
            else
            {
                _validationErrors.Remove(nameof(EmailAddress));
                RaiseErrorsChanged(nameof(EmailAddress));
            }

            if (string.IsNullOrEmpty(Name))
            {
                _validationErrors[nameof(Name)] = new List<string>
                {
                    CoreTerms.EmailServerConfiguration_Error_NameIsRequired
                };
                RaiseErrorsChanged(nameof(Name));
            }
            else
            {
                _validationErrors.Remove(nameof(Name));
                RaiseErrorsChanged(nameof(Name));
            }

            // An empty test address is allowed. In that case any existing error on this field is
            // removed.
            if (!string.IsNullOrEmpty(SendTestEmailTo))
            {
                // Unlike the other rules, a failure here also clears IsEmailValid. The valid
                // branch leaves IsEmailValid as the setter last computed it.
                if (!Regex.IsMatch(SendTestEmailTo, EmailRegex, RegexOptions.IgnoreCase, new System.TimeSpan(0, 0, 0, 0, 250)))
                {
                    _validationErrors[nameof(SendTestEmailTo)] = new List<string>
                    {
                        CoreTerms.EmailServerConfiguration_Error_TestEmailNotValid
                    };
                    RaiseErrorsChanged(nameof(SendTestEmailTo));
                    IsEmailValid = false;
                }
                else
                {
                    _validationErrors.Remove(nameof(SendTestEmailTo));
                    RaiseErrorsChanged(nameof(SendTestEmailTo));
                }
            }
            else
            {
                _validationErrors.Remove(nameof(SendTestEmailTo));
                RaiseErrorsChanged(nameof(SendTestEmailTo));
            }

            return !HasErrors;
        }
    }
}

/*
 * Shows the stored licence in an editable dialog and writes changes back through the licence
 * service. The constructor starts an asynchronous load that copies every Licence field into a
 * notifying property. Save builds a new Licence from those properties, saves it and closes the
 * dialog on success. A ValidationException from the service is shown as an error on Key, and the
 * dialog stays open. Revert copies the loaded licence back over the properties. Validation errors
 * are written into the base class's error store and announced through RaiseErrorsChanged.
 */
using System;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Services.Abstracts.Administration;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models;
using BrasaRio.Localizations.Properties.Core;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class LicenceManagerViewModel : BaseDialogViewModel
    {
        private readonly IDialogsService dialogsService;
        private readonly ILicenceService licenceService;
        /// <summary>
        /// Holds the licence as last loaded. RevertLicence reads from it, and SaveLicence never
        /// updates it, so Revert restores the loaded values even after a save.
        /// </summary>
        private Licence licence;
        /// <summary>
        /// Backing field for the Save button label, which SaveLicence switches to a "saving" text
        /// while the save is in progress.
        /// </summary>
        private string buttonSaveName;

        #region Properties
        public string ButtonSaveName
        {
            get => buttonSaveName;
            set
            {
                buttonSaveName = value;
                OnNotifyPropertyChanged("ButtonSaveName");
            }
        }

        private string application;
        public string Application
        {
            get => application;
            set
            {
                application = value;
                OnNotifyPropertyChanged("Application");
            }
        }

        private string version;
        public string Version
        {
            get => version;
            set
            {
                version = value;
                OnNotifyPropertyChanged("Version");
            }
        }

        private string brasaRioSerialNumber;
        public string BrasaRioSerialNumber
        {
            get => brasaRioSerialNumber;
            set
            {
                brasaRioSerialNumber = value;
                OnNotifyPropertyChanged("BrasaRioSerialNumber");
            }
        }

        private string computerSerialNumber;
        public string ComputerSerialNumber
        {
            get => computerSerialNumber;
            set
            {
                computerSerialNumber = value;
                OnNotifyPropertyChanged("ComputerSerialNumber");
            }
        }

        private string ports;
        public string Ports
        {
            get => ports;
            set
            {
                ports = value;
                OnNotifyPropertyChanged("Ports");
            }
        }

        private int fullUsersNamed;
        public int FullUsersNamed
        {
            get => fullUsersNamed;
            set
            {
                fullUsersNamed = value;
                OnNotifyPropertyChanged("FullUsersNamed");
            }
        }

        private int fullUsersFloating;
        public int FullUsersFloating
        {
            get => fullUsersFloating;
            set
            {
                fullUsersFloating = value;
                OnNotifyPropertyChanged("FullUsersFloating");
            }
        }

        private int maximumDocuments;
        public int MaximumDocuments
        {
            get => maximumDocuments;
            set
            {
                maximumDocuments = value;
                OnNotifyPropertyChanged("MaximumDocuments");
            }
        }

        private int diskSpace;
        public int DiskSpace
        {
            get => diskSpace;
            set
            {
                diskSpace = value;
                OnNotifyPropertyChanged("DiskSpace");
            }
        }

        private string others;
        public string Others
        {
            get => others;
            set
            {
                others = value;
                OnNotifyPropertyChanged("Others");
            }
        }

        private DateTime expiryDate;
        public DateTime ExpiryDate
        {
            get => expiryDate;
            set
            {
                expiryDate = value;
                OnNotifyPropertyChanged("ExpiryDate");
            }
        }

        private string key;
        public string Key
        {
            get => key;
            set
            {
                key = value;
                OnNotifyPropertyChanged("Key");
            }
        }

        /// <summary>
        /// Combined with Validate() in both the Save command's CanExecute and SaveLicence, so
        /// saving needs this flag set and no errors left in the base error store.
        /// </summary>
        private bool isViewValid;
        public bool IsViewValid
        {
            get => isViewValid;
            set
            {
                isViewValid = value;
                OnNotifyPropertyChanged("IsViewValid");
            }
        }
        #endregion // Properties

        #region Commands	
        public ICommand Save { get; set; }
        public ICommand Cancel { get; set; }
        public ICommand Revert { get; set; }	
        #endregion // Commands

        /// <summary>
        /// Both overlays are switched on for the length of a save and switched off in its finally
        /// block.
        /// </summary>
        public BlockScreenViewModel BlockScreenModel { get; set; }
        public SpinnerViewModel SpinnerModel { get; set; }

        public LicenceManagerViewModel(ICommandProvider commandProvider,
            IDialogsService dialogsService,
            ILicenceService licenceService,
            BlockScreenViewModel blockScreenModel,
            SpinnerViewModel spinnerModel)
        {
            this.dialogsService = dialogsService;
            this.licenceService = licenceService;

            ButtonSaveName = CoreTerms.Common_Button_Save;

            BlockScreenModel = blockScreenModel;
            SpinnerModel = spinnerModel;

            // The CanExecute delegate calls Validate(), so each re-query of the command also
            // refreshes the field errors.
            Save = commandProvider.CreateRelayCommand(_ => IsViewValid && Validate(), _ => SaveLicence());
            Cancel = commandProvider.CreateRelayCommand(_ => dialogsService.CloseDialog(this));
            Revert = commandProvider.CreateRelayCommand(_ => RevertLicence());

            // Started without being awaited, so the constructor returns before the fields are
            // filled and the view first binds to default values.
            LoadLicence();
        }

        #region private methods

        /// <summary>
        /// Runs as async void: a failure in Load or while copying fields is not returned to the
        /// constructor. The property setters raise change notifications, so the view updates as
        /// each value is copied.
        /// </summary>
        private async void LoadLicence()
        {
            licence = await licenceService.Load();

            Application = licence.Application;
            Version = licence.Version;
            BrasaRioSerialNumber = licence.BrasaRioSerialNumber;
            ComputerSerialNumber = licence.ComputerSerialNumber;
            Ports = licence.Ports;
            FullUsersNamed = licence.FullUsersNamed;
            FullUsersFloating = licence.FullUsersFloating;
            MaximumDocuments = licence.MaximumDocuments;
            DiskSpace = licence.DiskSpace;
            Others = licence.Others;
            ExpiryDate = licence.ExpiryDate;
            Key = licence.Key;
        }

        /// <summary>
        /// The busy state and the "saving" label are set before the try, and the finally block
        /// resets them whether the save succeeds, fails validation or throws.
        /// </summary>
        private async void SaveLicence()
        {
            SpinnerModel.IsBusy = true;
            BlockScreenModel.IsBusy = true;
            ButtonSaveName = CoreTerms.Common_Button_Saving;

            try
            {
                // Checks the same condition as the command's CanExecute again, so a call that
                // skips that check still saves nothing when invalid.
                if (IsViewValid && Validate())
                {
                    // This local Licence shadows the field, so the stored copy used by Revert
                    // keeps the loaded values.
                    var licence = new Licence
                    {
                        Application = Application,
                        Version = Version,
                        BrasaRioSerialNumber = BrasaRioSerialNumber,
                        ComputerSerialNumber = ComputerSerialNumber,
                        Ports = Ports,
                        FullUsersNamed = FullUsersNamed,
                        FullUsersFloating = FullUsersFloating,
                        MaximumDocuments = MaximumDocuments,
                        DiskSpace = DiskSpace,
                        Others = Others,
                        ExpiryDate = ExpiryDate,
                        Key = Key,
                    };

                    try
                    {
                        await licenceService.Save(licence);
                        // Closing only after the awaited save completes keeps the dialog open when
                        // Save throws.
                        dialogsService.CloseDialog(this);
                    }
                    catch (ValidationException ex)
                    {
                        // A ValidationException from the service is bound to the Key field
                        // whatever its cause, replacing any earlier Key error with the exception
                        // message.
                        _validationErrors["Key"] = new System.Collections.Generic.List<string> { ex.Message };
                        RaiseErrorsChanged("Key");
                    }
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
        /// Copies every field back from the loaded licence. It depends on LoadLicence having
        /// completed, since the licence field is null until then.
        /// </summary>
        public void RevertLicence()
        {
            Application = licence.Application;
            Version = licence.Version;
            BrasaRioSerialNumber = licence.BrasaRioSerialNumber;
            ComputerSerialNumber = licence.ComputerSerialNumber;
            Ports = licence.Ports;
            FullUsersNamed = licence.FullUsersNamed;
            FullUsersFloating = licence.FullUsersFloating;
            MaximumDocuments = licence.MaximumDocuments;
            DiskSpace = licence.DiskSpace;
            Others = licence.Others;
            ExpiryDate = licence.ExpiryDate;
            Key = licence.Key;
        }

        /// <summary>
        /// Sets or clears an error entry for each numeric field and then reports validity as the
        /// absence of any error in the store. Errors on other keys, such as the Key error from a
        /// failed save, also make it return false.
        /// </summary>
        private bool Validate()
        {
            int value;
            if (!int.TryParse(FullUsersNamed.ToString(), out value))
            {
                _validationErrors["FullUsersNamed"] = new System.Collections.Generic.List<string> { CoreTerms.LicenceManager_Error_FullUsersName };
                RaiseErrorsChanged("FullUsersNamed");
            }
            else
            {
                _validationErrors.Remove("FullUsersNamed");
                RaiseErrorsChanged("FullUsersNamed");
            }

            if (!int.TryParse(FullUsersFloating.ToString(), out value))
            {
                _validationErrors["FullUsersFloating"] = new System.Collections.Generic.List<string> { CoreTerms.LicenceManager_Error_FullUsersInteger };
                RaiseErrorsChanged("FullUsersFloating");
            }
            else 
            {
                _validationErrors.Remove("FullUsersNamed");
                RaiseErrorsChanged("FullUsersNamed");
            }

            if (!int.TryParse(MaximumDocuments.ToString(), out value))
            {
                _validationErrors["MaximumDocuments"] = new System.Collections.Generic.List<string> { CoreTerms.LicenceManager_Error_MaxDocumentsShouldBeInteger };
                RaiseErrorsChanged("MaximumDocuments");
            }
            else
            {
                _validationErrors.Remove("FullUsersNamed");
                RaiseErrorsChanged("FullUsersNamed");
            }

            if (!int.TryParse(DiskSpace.ToString(), out value))
            {
                _validationErrors["DiskSpace"] = new System.Collections.Generic.List<string> { CoreTerms.LicenceManager_Error_DiskSpaceShouldBeIntefer };
                RaiseErrorsChanged("DiskSpace");
            }
            else
            {
                _validationErrors.Remove("DiskSpace");
                RaiseErrorsChanged("DiskSpace");
            }

            return !HasErrors;
        }

        #endregion //private methods
    }
}

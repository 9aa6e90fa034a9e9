/*
 * Loads either a folder or a template into one edit dialog and checks the folder's tag values.
 * Assigning CurrentFolder or CurrentTemplate with a non-empty name routes through GetValues.
 * GetValues refills the tag, permission, column and requested-tag view models that were injected
 * in the constructor. A template is first copied into a Folder so both paths share that loader.
 * LabelText and IsFolder record which kind was loaded last, and Validate records "Field" and
 * "PickField" errors in the base dialog's error store.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Core.Models.Tags;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Models.Administration.Templates;

namespace BrasaRio.Client.Core.Concrete.DialogsControls
{
    public class EditTemplateFolderViewModel : BaseDialogViewModel
    {
        private readonly TagValueHelper tagValueHelper;
        private Folder currentFolder;
        private Template currentTemplate;
        private string currentFolderName;
        private FolderColumnsControlViewModel folderColumnsControl;
        private UpdateTagValuesViewModel folderTagValuesControl;

        
        #region Constructors...
        public EditTemplateFolderViewModel(UpdateTagValuesViewModel folderTagValuesControl, TagValueHelper tagValueHelper,
            RequestedTagsViewModel requestedTags, FolderColumnsControlViewModel folderColumnsControl, UpdatePermissionsViewModel updatePermissionsViewModel)
        {
            this.tagValueHelper = tagValueHelper;
            FolderColumnsControl = folderColumnsControl;
            FolderTagValuesControl = folderTagValuesControl;
            RequestedTags = requestedTags;
            UpdatePermissionsViewModel = updatePermissionsViewModel;
            // The tag control is set up for folder tags and marked non-empty before CurrentFolder
            // is assigned, so these settings already apply when any load starts.
            FolderTagValuesControl.AddActionType = AddTagsActionType.AddFolderTags;
            FolderTagValuesControl.IsNotEmpty = true;
            // All child view models are stored above, since a named folder here would make
            // GetValues write into each of them.
            CurrentFolder = new Folder();
        }
        #endregion


        #region Notification properties...
        public FolderColumnsControlViewModel FolderColumnsControl
        {
            get => folderColumnsControl;
            set
            {
                folderColumnsControl = value;
                OnNotifyPropertyChanged(nameof(FolderColumnsControl));
            }
        }

        public UpdateTagValuesViewModel FolderTagValuesControl
        {
            get => folderTagValuesControl;
            set
            {
                folderTagValuesControl = value;
                OnNotifyPropertyChanged(nameof(FolderTagValuesControl));
            }
        }

        public RequestedTagsViewModel RequestedTags { get; set; }

        public UpdatePermissionsViewModel UpdatePermissionsViewModel { get; set; }

        public Template CurrentTemplate
        {
            get => currentTemplate;
            set
            {
                currentTemplate = value;

                // A template with a null or empty Name is only stored and loads nothing. Its value
                // must be non-null because Name is read.
                if (!string.IsNullOrEmpty(value.Name))
                {
                    // Six properties are copied so that GetValues can serve templates and folders
                    // alike. For example, a template with two requested tags ends up with those
                    // two in RequestedTags.DocumentTags, just as a folder would.
                    var folder = new Folder()
                    {
                        Columns = value.Columns,
                        Name = value.Name,
                        Path = value.Path,
                        Permissions = value.Permissions,
                        RequestedTags = value.RequestedTags,
                        TagValues = value.TagValues
                    };

                    GetValues(folder);
                    LabelText = CoreTerms.EditTemplateFolder_Message_TemplateName;
                    // IsFolder false together with the template label marks template mode. The
                    // CurrentFolder setter sets the opposite pair, so whichever was assigned last
                    // wins.
                    IsFolder = false;
                    CurrentFolderName = value.Name;
                }
                // The notification is raised on every assignment, including one with an empty name
                // where nothing was loaded.
                OnNotifyPropertyChanged(nameof(CurrentTemplate));
            }
        }

        public Folder CurrentFolder
        {
            get => currentFolder;
            set
            {
                currentFolder = value;

                // As with templates, an unnamed folder is stored without loading, and a null value
                // would fail on the Name check.
                if (!string.IsNullOrEmpty(value.Name))
                {
                    GetValues(value);
                    LabelText = CoreTerms.EditTemplateFolder_Message_FolderName;
                    IsFolder = true;
                    CurrentFolderName = value.Name;
                }
                OnNotifyPropertyChanged(nameof(CurrentFolder));
            }
        }
        
        private string labelText;
        public string LabelText
        {
            get => labelText;
            set
            {
                labelText = value;
                OnNotifyPropertyChanged(nameof(LabelText));
            }
        }

        private bool isFolder;
        public bool IsFolder
        {
            get => isFolder;
            set
            {
                isFolder = value;
                OnNotifyPropertyChanged(nameof(IsFolder));
            }
        }

        public string CurrentFolderName
        {
            get => currentFolderName;
            set
            {
                currentFolderName = value;
                OnNotifyPropertyChanged(nameof(CurrentFolderName));
            }
        }
        #endregion


        #region Methods...
        /// <summary>
        /// Returns HasErrors, so true means invalid. An empty tag list clears both error keys.
        /// </summary>
        public bool Validate()
        {
            if (FolderTagValuesControl.Tags.Count > 0)
            {
                // Only text fields flagged IsRequired can fail here. Value is read through
                // ToString with a null check, so a missing or empty value of any type counts as
                // blank.
                if (FolderTagValuesControl.Tags.FirstOrDefault(t => t.IsTextField && t.IsRequired &&
                        string.IsNullOrEmpty(t.Value?.ToString())) != null)
                {
                    _validationErrors["Field"] =
                        new List<string> { CoreTerms.Common_Message_FieldIsRequired };
                    // Raising ErrorsChanged in both branches lets bound views clear an old message
                    // once the field is filled.
                    RaiseErrorsChanged("Field");
                }
                else
                {
                    _validationErrors.Remove("Field");
                    RaiseErrorsChanged("Field");
                }

                // Any pick list with no PickValue fails regardless of IsRequired. Example: one
                // required text field with Value null and one pick list with a value sets Field,
                // clears PickField and makes Validate return true.
                if (FolderTagValuesControl.Tags.FirstOrDefault(t => t.IsPickList && t.PickValue == null) != null)
                {
                    _validationErrors["PickField"] =
                        new List<string> { CoreTerms.Common_Message_FieldIsRequired };
                    RaiseErrorsChanged("PickField");
                }
                else
                {
                    _validationErrors.Remove("PickField");
                    RaiseErrorsChanged("PickField");
                }
            }
            else
            {
                // With no tags at all, both keys are removed, so Validate returns true only if the
                // base class still holds other errors.
                _validationErrors.Remove("Field");
                RaiseErrorsChanged("Field");
                _validationErrors.Remove("PickField");
                RaiseErrorsChanged("PickField");
            }

            return HasErrors;
        }

        private void GetValues(Folder value)
        {
            // Clearing keeps entries from an earlier folder or template from accumulating when the
            // dialog is reused.
            UpdatePermissionsViewModel.GroupPermissions.Clear();
            // This clears the collection views held up to now; a new collection built from the
            // folder's RequestedTags replaces it at the end.
            RequestedTags.DocumentTags.Clear();
            FolderColumnsControl.InitialFolderColumns.Clear();

            ObservableCollection<ObjectTagValue> mappedTags = new ObservableCollection<ObjectTagValue>();
            // The helper receives the folder's TagValues plus the tag control's AllTags and
            // TemplatePicklistValues and fills the new mappedTags collection, which then replaces
            // Tags as a whole.
            tagValueHelper.MapTagValues(value.TagValues, FolderTagValuesControl.AllTags, FolderTagValuesControl.TemplatePicklistValues,
                mappedTags, false, false);

            FolderTagValuesControl.Tags = mappedTags;

            // Admin group entries are left out. Each other entry is copied into a
            // DisplayGroupPermission with its permission value cast to DisplayPermission.
            foreach (var permission in value.Permissions.GroupPermissions
                .Where(p => !p.IsAdmin)
                .Select(p => new DisplayGroupPermission{Name = p.Name, Permissions = (DisplayPermission)p.Permissions})
                .ToList())
            {
                UpdatePermissionsViewModel.GroupPermissions.Add(permission);
            }

            UpdatePermissionsViewModel.DefaultPermission = value.Permissions.DefaultPermission;
            // The folder's Columns are passed to the columns control as its Parameters.
            // InitialFolderColumns was emptied above.
            FolderColumnsControl.Parameters = value.Columns;
            // A new ObservableCollection is built from RequestedTags, so later edits in the dialog
            // change this collection and not the list held by the folder.
            RequestedTags.DocumentTags = new ObservableCollection<Services.Models.Tags.FileMetatag>(value.RequestedTags);
        }
        #endregion
    }
}

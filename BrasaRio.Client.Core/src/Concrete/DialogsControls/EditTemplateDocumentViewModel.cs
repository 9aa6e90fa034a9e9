/*
 * Loads a template document into an edit dialog and checks its tag values. Assigning
 * CurrentDocument with a non-empty name drives all of the loading. It sets the displayed name and
 * rebuilds the tag list and group permissions in the injected child view models through
 * GetDocumentValues. It then points the breadcrumbs at the document's Source. Validate reads the
 * tags held by the tag view model and records "Field" and "PickField" errors through the base
 * dialog's error store.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Models.Administration.Templates;
using BrasaRio.Services.Models;
using BrasaRio.WebDavClient.Models;
using BrasaRio.Client.Core.Models.Tags;
using BrasaRio.Client.Core.Models;

namespace BrasaRio.Client.Core.Concrete.DialogsControls
{
    public class EditTemplateDocumentViewModel : BaseDialogViewModel
    {
        private readonly TagValueHelper tagValueHelper;
        private string currentDocumentName;
        private Document currentDocument;


        #region Constructors...
        public EditTemplateDocumentViewModel(TagValueHelper tagValueHelper, UpdatePermissionsViewModel updatePermissionsViewModel, UpdateTagValuesViewModel updateTagValuesViewModel, SecondaryBreadCrumbsViewModel secondaryBreadCrumbsViewModel)
        {
            this.tagValueHelper = tagValueHelper;
            SecondaryBreadCrumbsViewModel = secondaryBreadCrumbsViewModel;
            // The breadcrumb limits (50 for MaxLengthPath, 16 for MaxLengthName) are set before
            // CurrentDocument is first assigned, so they are already in place when the setter
            // writes ListItem.
            SecondaryBreadCrumbsViewModel.MaxLengthPath = 50;
            SecondaryBreadCrumbsViewModel.MaxLengthName = 16;
            
            UpdatePermissionsViewModel = updatePermissionsViewModel;
            UpdateTagValuesViewModel = updateTagValuesViewModel;

            // This assignment must come after the child view models are stored, because with a
            // non-empty name the setter writes into the breadcrumb, tag and permission view
            // models.
            CurrentDocument = new Document();
        }
        #endregion


        #region Notification properties...
        public UpdatePermissionsViewModel UpdatePermissionsViewModel { get; set; }

        public UpdateTagValuesViewModel UpdateTagValuesViewModel { get; set; }

        private SecondaryBreadCrumbsViewModel secondaryBreadCrumbsViewModel { get; set; }
        public SecondaryBreadCrumbsViewModel SecondaryBreadCrumbsViewModel
        {
            get => secondaryBreadCrumbsViewModel;
            set
            {
                secondaryBreadCrumbsViewModel = value;
                OnNotifyPropertyChanged(nameof(SecondaryBreadCrumbsViewModel));
            }
        }

        public string CurrentDocumentName
        {
            get => currentDocumentName;
            set
            {
                currentDocumentName = value;
                OnNotifyPropertyChanged(nameof(CurrentDocumentName));
            }
        }

        public Document CurrentDocument
        {
            get => currentDocument;
            set
            {
                currentDocument = value;
                // A document with a null or empty Name is only stored. The name, tags, permissions
                // and breadcrumbs keep their previous contents and no change notification is
                // raised. The value must be non-null because Name is read.
                if (!string.IsNullOrEmpty(value.Name))
                {
                    CurrentDocumentName = value.Name;
                    // Loading runs before the breadcrumb update and the notification, so by the
                    // time CurrentDocument is announced the tag and permission panels already hold
                    // this document's data.
                    GetDocumentValues(value);
                    SecondaryBreadCrumbsViewModel.ListItem = new ObjectDescriptor
                    {
                        Path = new DavPath(currentDocument.Source)
                    };
                    OnNotifyPropertyChanged(nameof(CurrentDocument));
                }
            }
        }
        #endregion


        #region Methods...
        /// <summary>
        /// Returns HasErrors, so true means invalid. With no tags, both error keys are cleared.
        /// </summary>
        public bool Validate()
        {
            if (UpdateTagValuesViewModel.Tags.Count > 0)
            {
                // Every text field with a null or empty value fails, whether or not it is marked
                // required. Value is cast to string, so a text field's Value is expected to be a
                // string or null.
                if (UpdateTagValuesViewModel.Tags.FirstOrDefault(t => string.IsNullOrEmpty((string)t.Value)
                        && t.IsTextField) != null)
                {
                    _validationErrors["Field"] =
                        new List<string> { CoreTerms.Common_Message_FieldIsRequired };
                    // ErrorsChanged is raised in both branches so bound views also drop a stale
                    // message once the field is filled. Example: a text field with Value "" plus a
                    // pick list with a PickValue sets Field, clears PickField and makes Validate
                    // return true.
                    RaiseErrorsChanged("Field");
                }
                else
                {
                    _validationErrors.Remove("Field");
                    RaiseErrorsChanged("Field");
                }

                // Any pick list without a selected PickValue fails, independently of the
                // text-field check, so both keys can be set at once.
                if (UpdateTagValuesViewModel.Tags.FirstOrDefault(t => t.PickValue == null
                        && t.IsPickList) != null)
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
                _validationErrors.Remove("Field");
                RaiseErrorsChanged("Field");
                _validationErrors.Remove("PickField");
                RaiseErrorsChanged("PickField");
            }

            return HasErrors;
        }

        private void GetDocumentValues(Document document)
        {
            // Permissions are cleared first so entries from a previously loaded document do not
            // pile up. Tags need no clearing because a new collection replaces them below.
            UpdatePermissionsViewModel.GroupPermissions.Clear();
            ObservableCollection < ObjectTagValue > mappedTags = new ObservableCollection<ObjectTagValue>();
            // The helper receives the document's TagValues together with the tag view model's
            // AllTags and TemplatePicklistValues and writes its result into the fresh mappedTags
            // collection.
            tagValueHelper.MapTagValues(document.TagValues, UpdateTagValuesViewModel.AllTags, UpdateTagValuesViewModel.TemplatePicklistValues,
                mappedTags, false, false);

            UpdateTagValuesViewModel.Tags = mappedTags;

            // Admin group entries are skipped. Each remaining entry becomes a
            // DisplayGroupPermission with the same name and its permission value cast to
            // DisplayPermission.
            foreach (var permission in document.Permissions.GroupPermissions.Where(p=> !p.IsAdmin)
                .Select(p=> new DisplayGroupPermission{Name = p.Name, Permissions = (DisplayPermission)p.Permissions})
                .ToList())
            {
                UpdatePermissionsViewModel.GroupPermissions.Add(permission);
            }

            UpdatePermissionsViewModel.DefaultPermission = document.Permissions.DefaultPermission;
        }
        #endregion
    }
}

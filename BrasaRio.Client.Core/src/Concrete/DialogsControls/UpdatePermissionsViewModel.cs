/*
 * Backs a dialog that edits group permissions on a folder or list item. Assigning Parameters loads
 * that object's permissions from the permissions service and shows its non-admin groups as
 * editable entries. Selection changes flow through SelectionChanged into selectedItems and
 * CommonPermission. Setting CommonPermission flows the other way, onto the selected groups.
 * Changing DefaultPermission rewrites the groups that follow the default and then recomputes the
 * common value. The isInSelection flag keeps these two directions from feeding each other.
 */
using System.Linq;
using System.Collections.ObjectModel;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models.Administration.Templates;
using BrasaRio.Services.Models.Permissions;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Models;

namespace BrasaRio.Client.Core.Concrete.DialogsControls
{
    public class UpdatePermissionsViewModel : BaseDialogViewModel
    {
        private readonly IPermissionsService permissionsService;
        /// <summary>
        /// True only while SelectionChanged runs; UpdateSelectedPermissions reads it.
        /// </summary>
        private bool isInSelection;

        #region Properties

        private ItemsChangeObservableCollection<DisplayGroupPermission> groupPermissions;
        private object parameters;
        private string itemName;
        private ObjectPermissions permissions;
        private DefaultPermission defaultPermission;
        private DisplayPermission commonPermission;

        /// <summary>
        /// Groups whose IsSelected is true, in the order they were selected; the first one is the
        /// reference when CommonPermission is worked out.
        /// </summary>
        private ObservableCollection<DisplayGroupPermission> selectedItems;

        public string ItemName
        {
            get { return itemName; }
            set
            {
                itemName = value;
                OnNotifyPropertyChanged("ItemName");
            }
        }

        public ObjectPermissions Permissions
        {
            get { return permissions; }
            set
            {
                permissions = value;
                OnNotifyPropertyChanged("Permissions");
            }
        }

        public DefaultPermission DefaultPermission
        {
            get { return defaultPermission; }
            set
            {
                defaultPermission = value; 
                // The groups are rewritten before the change is announced, so listeners see the
                // updated group levels together with the new default.
                UpdateGroupPermissions();
                OnNotifyPropertyChanged("DefaultPermission");
            }
        }

        public DisplayPermission CommonPermission
        {
            get { return commonPermission; }
            // Assigning a level here copies it onto each selected group, subject to the checks in
            // UpdateSelectedPermissions.
            set { commonPermission = value; UpdateSelectedPermissions(); OnNotifyPropertyChanged("CommonPermission"); }
        }

        public ItemsChangeObservableCollection<DisplayGroupPermission> GroupPermissions
        {
            get { return groupPermissions; }
            set
            {
                groupPermissions = value;
                OnNotifyPropertyChanged("GroupPermissions");
            }
        }


        public object Parameters
        {
            get { return parameters; }
            set
            {
                parameters = value;
                // Every assignment triggers a load. LoadPermissions is async void, so the setter
                // returns before the data arrives, and load errors are not passed back to the
                // caller.
                LoadPermissions(value);
                OnNotifyPropertyChanged("Parameters");
            }
        }

        #endregion

        public UpdatePermissionsViewModel(IPermissionsService permissionsService, ICommandProvider commandProvider)
        {
            this.permissionsService = permissionsService;
            GroupPermissions = new ItemsChangeObservableCollection<DisplayGroupPermission>
            {
                PropertyChangedHandler = new ItemsChangeObservableCollection<DisplayGroupPermission>.
                    ItemPropertyChanged(SelectionChanged)
            };

            selectedItems = new ObservableCollection<DisplayGroupPermission>();

        }

        /// <summary>
        /// Only ListViewItemElement and Folder parameters trigger a fetch, each supplying its name
        /// and path. After the fetch, the old selection is cleared and the groups are rebuilt.
        /// </summary>
        public async void LoadPermissions(object permissionsObject)
        {
            var listItem = permissionsObject as ListViewItemElement;
            if (listItem != null)
            {
                ItemName = listItem.Name;
                Permissions = await permissionsService.GetPermissions(listItem.Path.ToString());
            }
            var folderItem = permissionsObject as Folder;
            if (folderItem != null)
            {
                ItemName = folderItem.Name;
                Permissions = await permissionsService.GetPermissions(folderItem.Path);
            }
            selectedItems.Clear();
            
            // Admin groups are left out, so this dialog cannot edit them; each remaining level is
            // cast to the display enum.
            var cpElements = Permissions.GroupPermissions.Where(p => !p.IsAdmin)
                                                         .Select(p => new DisplayGroupPermission { Name = p.Name, Permissions = (DisplayPermission)p.Permissions }).ToList();
            // The groups shown are replaced, so a second load (Revert) shows the saved ones alone.
            GroupPermissions.Clear();
            foreach (var cp in cpElements)
                GroupPermissions.Add(cp);

            // The setter runs UpdateGroupPermissions over the freshly built groups.
            DefaultPermission = Permissions.DefaultPermission;
            // Marking the first group selected goes through the item handler set in the
            // constructor, so that group enters selectedItems and sets CommonPermission.
            if (GroupPermissions.Count > 0)
                GroupPermissions[0].IsSelected = true;
        }


        /// <summary>
        /// Setting a new group permissions
        /// </summary>
        /// <param name="selectedItem"></param>

        private void SelectionChanged(DisplayGroupPermission selectedItem)
        {
            // Keeps selectedItems in step with one group's IsSelected flag and recomputes
            // CommonPermission. The flag stops that recomputed value from being written back onto
            // the selected groups.
            isInSelection = true;
            if (selectedItem.IsSelected)
            {
                if (!selectedItems.Contains(selectedItem))
                    selectedItems.Add(selectedItem);

            }
            else
                selectedItems.Remove(selectedItem);

            UpdateCommonPermission();
            isInSelection = false;
        }

        private void UpdateCommonPermission()
        {

            // With nothing selected, or with several selected that all share a level,
            // CommonPermission keeps its previous value. Example: selected levels X and Y give
            // Mixed, and X alone gives X.
            if (selectedItems.Count > 0)
            {
                var basePermision = selectedItems[0];

                if (selectedItems.Count == 1)
                    CommonPermission = basePermision.Permissions;
                else
                {
                    if (selectedItems.Any(p => p.Permissions != basePermision.Permissions))
                        CommonPermission = DisplayPermission.Mixed;

                }
            }
        }

        /// <summary>
        /// Sets the permissions to all GroupPermissions
        /// Default or Inherited => selected perm Default (its level, or inherited)
        /// other - as is
        /// </summary>

        private void UpdateGroupPermissions()
        {
            foreach (var permission in GroupPermissions)
            {
                // Only groups shown as Default or InheritedFromParent follow the default rule and
                // take the default's level; explicit levels stay as they are.
                if (permission.Permissions == DisplayPermission.Default || permission.Permissions == DisplayPermission.InheritedFromParent)
                    permission.Permissions = DefaultPermission ==
                        DefaultPermission.InheritedFromParent
                        ? DisplayPermission.InheritedFromParent
                        : (DisplayPermission)DefaultPermission;
            }
            // Selected groups may have just changed level, so the common value is refreshed.
            UpdateCommonPermission();
        }


        /// <summary>
        /// Sets the permissions to all selected GroupPermissions (If the selection is unique)
        /// </summary>

        private void UpdateSelectedPermissions()
        {
            // Mixed has no single level to apply, and during a selection change the value comes
            // from the groups rather than being chosen, so both cases leave the groups untouched.
            if (CommonPermission == DisplayPermission.Mixed || isInSelection)
                return;
            foreach (var selectedPermission in selectedItems)
            {
                selectedPermission.Permissions = CommonPermission;
            }
        }
    }
}

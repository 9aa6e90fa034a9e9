/*
 * Edits the permissions of one list item in a dialog, with UpdatePermissionsViewModel holding the
 * loaded permissions and the editable state. Save copies the edited group and default values back
 * into the loaded permissions model, persists it through the permissions service, then closes the
 * dialog. Revert reloads from the same item parameters, dropping unsaved edits.
 */
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.DialogsControls;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Abstracts;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class PermissionsViewModel : BaseDialogViewModel 
    {
        private readonly IPermissionsService permissionsService;
        private readonly IDialogsService dialogsService;

        public const string HelpNamespace = "Permissions";
         public ICommand Save { get; set; }
        public ICommand Revert { get; set; }
        public ICommand Cancel { get; set; }

        public UpdatePermissionsViewModel UpdatePermissionsViewModel { get; set; }

        public PermissionsViewModel(ListViewItemElement parameters, 
            UpdatePermissionsViewModel updatePermissionsViewModel,
            IPermissionsService permissionsService, 
            ICommandProvider commandProvider,
            IDialogsService dialogsService, HelpHelper helpHelper)
        {
            this.dialogsService = dialogsService;
            this.permissionsService = permissionsService;
            UpdatePermissionsViewModel = updatePermissionsViewModel;

            // The parameters are kept on the child view model so Revert can reload the same item
            // later.
            UpdatePermissionsViewModel.Parameters = parameters;
            HelpLink = helpHelper.GetHelpLink(HelpNamespace);

            Save = commandProvider.CreateRelayCommand(async (o) => await SavePermissions());

            Revert = commandProvider.CreateRelayCommand((o) => UpdatePermissionsViewModel.LoadPermissions(UpdatePermissionsViewModel.Parameters));
        }

        private async Task SavePermissions()
        {
            foreach (var groupPermission in UpdatePermissionsViewModel.GroupPermissions)
            {
                // Groups are matched by name; an edited group with no match is skipped rather than
                // added, and with duplicate names only the first match is updated.
                var p = UpdatePermissionsViewModel.Permissions.GroupPermissions.FirstOrDefault(
                    p2 => p2.Name == groupPermission.Name);
                if (p != null)
                {
                    // InheritedFromParent is written back as Default; every other display value is
                    // cast directly to the service permission type.
                    p.Permissions = (Services.Models.Permissions.Permission)((groupPermission.Permissions == DisplayPermission.InheritedFromParent)
                        ? DisplayPermission.Default
                        : groupPermission.Permissions);
                }
            }

            UpdatePermissionsViewModel.Permissions.DefaultPermission = UpdatePermissionsViewModel.DefaultPermission;
            await permissionsService.SetPermissions(UpdatePermissionsViewModel.Permissions);
            // This line is not reached if SetPermissions throws, so the dialog then stays open.
            dialogsService.CloseDialog(this);
        }
    }
}

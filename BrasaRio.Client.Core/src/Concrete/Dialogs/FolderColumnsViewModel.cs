/*
 * Hosts a column-chooser control inside a dialog and reports the chosen columns when the user
 * saves. The constructor hands the raw parameters to the control. Save closes the dialog and then
 * publishes a ColumnsChanged message on the message hub, tagged with the active tab. Cancel only
 * closes the dialog and publishes nothing.
 */
using System;
using System.Linq;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.DialogsControls;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Models;
using BrasaRio.Localizations.Properties.Core;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class FolderColumnsViewModel : BaseDialogViewModel
    {
        public ICommand Save { get; }
        public ICommand Cancel { get; }

        public FolderColumnsControlViewModel FolderColumnsControl { get; set; }

        #region View model constructors

        public FolderColumnsViewModel(
                ICommandProvider commandProvider,
                IDialogsService dialogsService,
                IMessageHub messageHub, 
                FolderColumnsControlViewModel folderColumnsControl, 
                Lazy<ITabsService> tabsService,
                object parameters)
        {
            FolderColumnsControl = folderColumnsControl;
            // The parameters are not inspected here; they are forwarded as an opaque object for
            // the control to interpret.
            FolderColumnsControl.Parameters = parameters;

            Cancel = commandProvider.CreateRelayCommand(_ =>
            { 
                dialogsService.CloseDialog(this);
            });

            Save = commandProvider.CreateRelayCommand(_ =>
            {
                dialogsService.CloseDialog(this);
                // The tabs service is Lazy, so it is resolved only when Save runs, not when the
                // dialog is built.
                messageHub.Publish(new ColumnsChanged
                {
                    TabId = tabsService.Value.ActiveTabId ?? Guid.Empty, 
                    
                    Columns = FolderColumnsControl
                        .Columns
                        .Select(c => FolderColumnsControl
                            .InitialFolderColumns
                            .FirstOrDefault(ic => ic.Id == c.Id))
                            .ToList()             
                });
            });
        }

        #endregion //View model constructors
    }
}

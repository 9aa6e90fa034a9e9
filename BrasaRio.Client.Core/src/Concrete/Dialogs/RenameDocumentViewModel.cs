/*
 * Drives a dialog that renames one document or folder shown in the list view. The constructor
 * captures the item, seeds Name and wires Cancel and Save. Every change to Name reruns the
 * illegal-character check, which fills the validation errors that Save's enablement reads through
 * HasErrors. Saving validates again, calls the document or folder service depending on the item
 * type, closes the dialog, and then asks the active tab's list view to refresh with the renamed
 * item selected.
 */
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;
using BrasaRio.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using BrasaRio.Services.Models;
using BrasaRio.WebDavClient.Models;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class RenameDocumentViewModel : BaseDialogViewModel
    {
        private string title;
        private string name;
        private string buttonSaveName;
        private readonly IDocumentsService documentsService;
        private readonly IMessageHub messageHub;
        private readonly IFoldersService foldersService;
        private readonly IDialogsService dialogsService;
        private readonly ITabsService tabsService;
        private readonly ProgressHelper progressHelper;

        /// <summary>
        /// The item being renamed. It is assigned before Name in the constructor because the Name
        /// setter passes it to validation.
        /// </summary>
        private ListViewItemElement item;

        public string Name
        {
            get => name;
            // Validation runs before the change notification, so the error state for the new value
            // is already raised when Name is reported as changed.
            set
            {
                name = value;
                ValidateName(item);
                OnNotifyPropertyChanged(nameof(Name));
            }
        }
        public string Title
        {
            get => title;
            set
            {
                title = value;
                OnNotifyPropertyChanged(nameof(Title));
            }
        }

        public string ButtonSaveName
        {
            get => buttonSaveName;
            set
            {
                buttonSaveName = value;
                OnNotifyPropertyChanged(nameof(ButtonSaveName));
            }
        }
        public SpinnerViewModel SpinnerModel { get; set; }
        public BlockScreenViewModel BlockScreenModel { get; set; }
        public ICommand Cancel { get; set; }
        public ICommand Save { get; set; }

        public RenameDocumentViewModel(IDialogsService dialogsService, ICommandProvider commandProvider,
            IDocumentsService documentsService, IFoldersService foldersService, IMessageHub messageHub, ListViewItemElement parameters, SpinnerViewModel spinnerModel, ProgressHelper progressHelper, BlockScreenViewModel blockScreenModel, ITabsService tabsService)
            : base(commandProvider)
        {
            this.foldersService = foldersService;
            this.documentsService = documentsService;
            this.dialogsService = dialogsService;
            this.tabsService = tabsService;
            this.messageHub = messageHub;
            this.progressHelper = progressHelper;
            item = parameters;
            Name = parameters.Name;
            // The title is built once from the original name and does not follow later edits to
            // Name.
            Title = $"{CoreTerms.Common_Button_Rename}: {parameters.Name}";
            ButtonSaveName = CoreTerms.Common_Button_Rename;

            Cancel = commandProvider.CreateRelayCommand(a => dialogsService.CloseDialog(this));

            // Save can run only while HasErrors is false, and that state is driven by the
            // illegal-character check in ValidateName.
            Save = commandProvider.CreateRelayCommand(a => !HasErrors, async a => await SaveChanged(parameters));

            SpinnerModel = spinnerModel;
            BlockScreenModel = blockScreenModel;
        }

        /// <summary>
        /// Returns true only for a non-empty name that passes the illegal-character check. A null
        /// or empty name returns false without touching _validationErrors, so it neither adds an
        /// error entry nor clears one left by an earlier value.
        /// </summary>
        private bool ValidateName(ListViewItemElement itemElement)
        {
            if (string.IsNullOrEmpty(Name))
            {
                return false;
            }
            var result = EncodingHelper.CheckNameIllegalCharacters(Name);
            if (!result)
            {
                // An invalid name replaces any earlier entry for Name with a single message.
                // ErrorsChanged is raised in both branches so bindings query the errors again.
                _validationErrors[nameof(Name)] = new List<string>() { CoreTerms.RenameDocument_Text_NameIllegal };
                RaiseErrorsChanged(nameof(Name));
                return result;
            }
            _validationErrors.Remove(nameof(Name));
            RaiseErrorsChanged(nameof(Name));
            return result;
        }

        /// <summary>
        /// If validation fails, nothing happens and the dialog stays open. If a service throws, the
        /// exception propagates, but only after the finally block has reset the busy flags and the
        /// button text.
        /// </summary>
        private async Task SaveChanged(ListViewItemElement parameters)
        {
            SpinnerModel.IsBusy = true;
            BlockScreenModel.IsBusy = true;
            ButtonSaveName = CoreTerms.Common_Button_Renaming;
            try
            {
                if (ValidateName(parameters))
                {
                    // The new path is the parent's path with the name appended and no separator
                    // added. If the parent path renders as "/a/" and Name is "b", the result is
                    // "/a/b".
                    DavPath newPath = new DavPath(parameters.Parent.Path + Name);

                    if (parameters.Type == ObjectType.Document)
                    {
                        await documentsService.Rename(parameters, Name, null);
                    }

                    if (parameters.Type == ObjectType.Folder)
                    {
                        await foldersService.Rename(parameters, Name, null);
                        // Folder paths get a trailing slash, so the example above becomes "/a/b/".
                        newPath = new DavPath(newPath.ToString() + '/');
                    }

                    // The dialog closes before the refresh is published. When there is no active
                    // tab, the refresh is addressed to Guid.Empty.
                    dialogsService.CloseDialog(this);

                    messageHub.Publish(new RefreshRequested
                    {
                        TabId = tabsService.ActiveTabId ?? Guid.Empty,
                        SelectedItems = new List<ObjectDescriptor> { new ObjectDescriptor { Path = newPath } },
                        RefreshTarget = RefreshPanels.ListView
                    });
                }
            }
            finally
            {
                SpinnerModel.IsBusy = false;
                BlockScreenModel.IsBusy = false;
                ButtonSaveName = CoreTerms.Common_Button_Rename;
            }

        }
    }
}

/*
 * Saves the View passed in as a new view. Save, enabled only while the dialog has no validation
 * errors, gives the view a fresh Id and clears its Path. It then stores the view through the views
 * service and publishes a ViewsChangeRequest naming that new Id and the active tab.
 */
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using System;
using System.Windows.Input;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class SaveViewViewModel : BaseDialogViewModel
    {
        private View view;

        public View View
        {
            get => view;
            set
            {
                view = value;
                OnNotifyPropertyChanged(nameof(View));
            }
        }

        public ICommand Cancel { get; set; }

        public ICommand Save { get; set; }

        public SpinnerViewModel SpinnerModel { get; set; }

        public BlockScreenViewModel BlockScreenModel { get; set; }

        public SaveViewViewModel(IDialogsService dialogsService, ICommandProvider commandProvider, IViewsService viewsService, IMessageHub messageHub,
            SpinnerViewModel spinnerModel, BlockScreenViewModel blockScreenModel, ITabsService tabsService, View parameters) : base(commandProvider)
        {
            this.SpinnerModel = spinnerModel;
            this.BlockScreenModel = blockScreenModel;
            // Assigns the backing field directly, so no PropertyChanged is raised for the initial
            // View.
            view = parameters;
            Cancel = commandProvider.CreateRelayCommand(o => dialogsService.CloseDialog(this));
            Save = commandProvider.CreateRelayCommand(o => !HasErrors,
            async o =>
            {
                SpinnerModel.IsBusy = true;
                BlockScreenModel.IsBusy = true;
                try
                {
                    // A new Guid string and a null Path give the stored view its own identity,
                    // separate from the view it was opened with.
                    View.Id = Guid.NewGuid()
                        .ToString();
                    view.Path = null;
                    await viewsService.Save(View);
                    // When no tab is active, Guid.Empty is sent as the TabId.
                    messageHub.Publish(new ViewsChangeRequest {ViewId = View.Id, TabId = tabsService.ActiveTabId ?? Guid.Empty});
                    dialogsService.CloseDialog(this);
                }
                finally
                {
                    // The busy flags clear even when Save throws, and the dialog then stays open
                    // because CloseDialog was skipped.
                    SpinnerModel.IsBusy = false;
                    BlockScreenModel.IsBusy = false;
                }
            });
        }
    }
}

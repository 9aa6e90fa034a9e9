/*
 * Drives a dialog that renames a saved view. The dialog edits the passed-in item directly through
 * View. Save reloads the stored view by its path, copies only the name across, saves it, announces
 * the change for the active tab and closes. The busy flags stay set during the save and are
 * cleared in a finally block.
 */
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using System.Windows.Input;
using ViewListItem = BrasaRio.Client.Core.Models.ViewListItem;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class RenameViewViewModel : BaseDialogViewModel
    {
        private ViewListItem view;

        public ViewListItem View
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

        public RenameViewViewModel(IDialogsService dialogsService, ICommandProvider commandProvider,
            IViewsService viewsService, IMessageHub messageHub,
            SpinnerViewModel spinnerModel, BlockScreenViewModel blockScreenModel, ITabsService tabsService, ViewListItem parameters)
            : base(commandProvider)
        {
            SpinnerModel = spinnerModel;
            BlockScreenModel = blockScreenModel;
            // Assigning the field directly means no change notification fires during construction.
            view = parameters;

            Cancel = commandProvider.CreateRelayCommand(a => dialogsService.CloseDialog(this));

            Save = commandProvider.CreateRelayCommand(a => !HasErrors, async a =>
            {
                SpinnerModel.IsBusy = true;
                BlockScreenModel.IsBusy = true;
                try
                {
                    // Reloading by path gives a fresh copy, so only the name comes from the dialog
                    // and every other field is saved as it was stored.
                    var newItem = await viewsService.Load(view.Path.ToString());
                    newItem.Name = view.Name;
                    await viewsService.Save(newItem);
                    // When there is no active tab, the request goes to Guid.Empty. If Load or Save
                    // throws, nothing is published and the dialog stays open.
                    messageHub.Publish(new ViewsChangeRequest { TabId = tabsService.ActiveTabId ?? System.Guid.Empty, ViewId = View.Id });
                    dialogsService.CloseDialog(this);
                }
                finally
                {
                    SpinnerModel.IsBusy = false;
                    BlockScreenModel.IsBusy = false;
                }
            });
        }
    }
}

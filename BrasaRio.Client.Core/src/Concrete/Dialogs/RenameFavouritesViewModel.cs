/*
 * Drives a dialog that renames an entry in the favourites list. Save sets the spinner and
 * screen-block flags, renames the entry through the favourites service, tells the left bar to
 * update the favourites entry at the item's path with the new name, and closes the dialog. The
 * flags are cleared in a finally block whatever the outcome.
 */
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Abstracts;
using System.Windows.Input;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class RenameFavouritesViewModel : BaseDialogViewModel
    {
        private string name;

        /// <summary>
        /// Unlike the document rename dialog, this setter runs no validation on the new name.
        /// </summary>
        public string Name
        {
            get => name;
            set
            {
                name = value;
                OnNotifyPropertyChanged(nameof(Name));
            }
        }

        public ICommand Cancel { get; set; }
        public ICommand Save { get; set; }

        public SpinnerViewModel SpinnerModel { get; set; }
        public BlockScreenViewModel BlockScreenModel { get; set; }

        public RenameFavouritesViewModel(IDialogsService dialogsService, ICommandProvider commandProvider,
            IFavoritesService favoritesService, IMessageHub messageHub,
            SpinnerViewModel spinnerModel, BlockScreenViewModel blockScreenModel, ListViewItem parameters)
            : base(commandProvider)
        {
            SpinnerModel = spinnerModel;
            BlockScreenModel = blockScreenModel;
            Name = parameters.Name;

            Cancel = commandProvider.CreateRelayCommand(a => dialogsService.CloseDialog(this));

            Save = commandProvider.CreateRelayCommand(a => !HasErrors, async a =>
            {
                SpinnerModel.IsBusy = true;
                BlockScreenModel.IsBusy = true;
                try
                {
                    // If the rename throws, no update is published and the dialog stays open,
                    // because both steps come after this awaited call.
                    await favoritesService.Rename(parameters, Name);
                    // The change is keyed by the item's unchanged path, and only the new name is
                    // carried with it.
                    messageHub.Publish(new LeftBarUpdateRequest()
                    {
                        Collection = LeftBarCollection.Favourites,
                        ChangedObjects = new System.Collections.Generic.List<ChangedItem>
                        {
                            new ChangedItem { Path = parameters.Path, NewName = Name }
                        }
                    });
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

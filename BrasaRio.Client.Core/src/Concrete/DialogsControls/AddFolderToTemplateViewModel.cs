/*
 * Holds the folder name typed into an add-folder form, raising a change notification on every set
 * so bindings refresh.
 */
using BrasaRio.Client.Core.Concrete.Base;

namespace BrasaRio.Client.Core.Concrete.DialogsControls
{
    public class AddFolderToTemplateViewModel : BaseViewModel
    {
        private string newFolderName;

        public string NewFolderName
        {
            get => newFolderName;
            set
            {
                newFolderName = value;
                OnNotifyPropertyChanged();
            }
        }
    }
}

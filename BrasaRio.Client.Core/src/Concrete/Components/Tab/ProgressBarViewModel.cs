/*
 * Holds a busy flag for a progress bar and derives a one-shot finished flag: turning IsBusy from
 * true to false sets IsLoadingFinished, and any other assignment clears it.
 */
using System.Reactive.Linq;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Core.Concrete.Components.Tab
{
    public class ProgressBarViewModel : BaseTabViewModel
    {
        private bool isBusy;

        private bool isLoadingFinished;

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                // Only the backing field is written here, so no IsLoadingFinished change notice is
                // raised when IsBusy changes.
                if (isBusy && !value)
                    isLoadingFinished = true;
                else
                    isLoadingFinished = false;

                isBusy = value;
                OnNotifyPropertyChanged(nameof(IsBusy));
            }
        }

        public bool IsLoadingFinished
        {
            get { return isLoadingFinished; }
            set
            {
                isLoadingFinished = value;
                OnNotifyPropertyChanged(nameof(IsLoadingFinished));
            }
        }
    }
}

/*
 * Exposes one IsBusy flag for a tab spinner; each assignment, even of the same value, stores it
 * and raises a change notice.
 */
using System.Reactive.Linq;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Core.Concrete.Components.Tab
{
    public class SpinnerViewModel : BaseTabViewModel
    {
        private bool isBusy;

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                OnNotifyPropertyChanged(nameof(IsBusy));
            }
        }
    }
}

/*
 * Exposes a single notifying IsLoaded flag for a swirl spinner in a tab; it starts as true because
 * the constructor sets it through the property.
 */
using System.Reactive.Linq;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Core.Concrete.Components.Tab
{
    public class SpinnerSwirlViewModel : BaseTabViewModel
    {
        private bool isLoaded;


        public bool IsLoaded
        {
            get { return isLoaded; }
            set
            {
                isLoaded = value;
                OnNotifyPropertyChanged(nameof(IsLoaded));
            }
        }

        public SpinnerSwirlViewModel()
        {
            IsLoaded = true;
        }
    }
}

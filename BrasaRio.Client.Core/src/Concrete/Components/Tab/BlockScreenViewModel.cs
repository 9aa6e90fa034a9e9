/*
 * Holds a busy flag and a label text for a blocking overlay, raising a change notification on each
 * set so a bound view can show or hide it; the label starts out empty.
 */
using BrasaRio.Client.Core.Concrete.Base;

namespace BrasaRio.Client.Core.Concrete.Components.Tab
{
    public class BlockScreenViewModel : BaseTabViewModel
    {
        private bool isBusy;
        private string labelText = "";

        public bool IsBusy
        {
            get => isBusy;
            set
            {
                isBusy = value;
                OnNotifyPropertyChanged(nameof(IsBusy));
            }
        }

        public string LabelText
        {
            get => labelText;
            set
            {
                labelText = value;
                OnNotifyPropertyChanged(nameof(LabelText));
            }
        }
    }
}

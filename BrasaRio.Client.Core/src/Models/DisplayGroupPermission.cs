/*
 * A named group permission row with selection state. Permissions and IsSelected both raise
 * PropertyChanged through NotifyPropertyChanged, but they differ in when they notify.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BrasaRio.Client.Core.Models
{
    public class DisplayGroupPermission : INotifyPropertyChanged
    {
        private DisplayPermission permissions;

        private bool isSelected;

        public string Name { get; set; }

        public DisplayPermission Permissions
        {
            get
            {
                return this.permissions;
            }

            set
            {
                // Notifies on every assignment, even when the same permission value is set again.
                this.permissions = value;
                this.NotifyPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsSelected
        {
            get => this.isSelected;

            set
            {
                // The equality check suppresses the event when selection is set to its current
                // value, unlike Permissions above.
                if (value != this.isSelected)
                {
                    this.isSelected = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// CallerMemberName fills propertyName with the calling setter's name, such as
        /// "IsSelected"; the empty default applies only to explicit calls that omit it.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

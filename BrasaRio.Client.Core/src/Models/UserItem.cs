/*
 * A selectable user entry with a real name, a name and an owning group. It implements ISelectable,
 * and IsInactive and IsSelected raise PropertyChanged on every set.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BrasaRio.Client.Core.Annotations;

namespace BrasaRio.Client.Core.Models
{
    public class UserItem : INotifyPropertyChanged, ISelectable
    {
        private bool isSelected;
        private bool isInactive;

        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public string RealName { get; set; }

        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public GroupItem Group { get; set; }

        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public string Name { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in "IsInactive" or "IsSelected" from the setters; the attribute
        /// lets analyzers treat this method as the notifier.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this,new PropertyChangedEventArgs(propertyName));
        }

        public bool IsInactive
        {
            get => isInactive;
            set
            {
                // Notifies even when the value is unchanged, the same as IsSelected below.
                isInactive = value;
                OnPropertyChanged();
            }
        }

        public bool IsSelected
        {
            get => isSelected;
            set
            { 
                isSelected = value;
                OnPropertyChanged();
            }
        }
    }
}

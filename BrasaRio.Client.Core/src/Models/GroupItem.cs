/*
 * A selectable, expandable group node whose Children are user items. It implements ISelectable,
 * and setting IsExpanded or IsSelected raises PropertyChanged so that bound views refresh
 * expansion and selection.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BrasaRio.Client.Core.Annotations;

namespace BrasaRio.Client.Core.Models
{
    public class GroupItem : INotifyPropertyChanged, ISelectable
    {
        private bool isExpanded;
        private bool isSelected;

        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public string Name { get; set; }

        // ReSharper disable once CollectionNeverUpdated.Global
        public ObservableCollection<UserItem> Children { get; set; }

        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                // Assigns and notifies unconditionally, so setting the same value again still
                // raises the event.
                isExpanded = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The attribute marks this method as the notifier for analyzers, and CallerMemberName
        /// supplies the setter's property name, such as "IsExpanded".
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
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

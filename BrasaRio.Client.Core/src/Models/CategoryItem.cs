/*
 * A category tree node with a name, a path and nested Children. Only IsSelected raises
 * PropertyChanged, so bound views see selection changes but not edits to Name, Path, Children or
 * IsExpanded.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BrasaRio.Client.Core.Models
{
    public class CategoryItem : INotifyPropertyChanged
    {
        private bool isSelected;

        public string Name { get; set; }

        public string Path { get; set; }

        public List<CategoryItem> Children { get; set; }

        public bool IsExpanded { get; set; }

        public bool IsSelected
        {
            get => isSelected;

            set
            {
                // Raises the event on every assignment, even when the value is unchanged.
                isSelected = value;
                NotifyPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

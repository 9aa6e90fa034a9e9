/*
 * A selectable document tile with a name, a descriptor, a category and tile dimensions. IsSelected
 * and IconSize raise PropertyChanged on every assignment, while the other properties are plain and
 * raise nothing.
 */
namespace BrasaRio.Client.Core.Models
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using BrasaRio.Services.Models;

    public class MasterDocumentItem : INotifyPropertyChanged
    {
        private bool isSelected;

        private int iconSize;

        public string Name { get; set; }

        public ObjectDescriptor DocumentDescriptor { get; set; }

        public string Category { get; set; }

        public int TileWidth { get; set; }

        public int TileHeight { get; set; }

        public bool IsSelected
        {
            get => this.isSelected;

            set
            {
                this.isSelected = value;
                this.NotifyPropertyChanged();
            }
        }

        public int IconSize
        {
            get => this.iconSize;

            set
            {
                // Notifies even when the size is unchanged, so setting 32 twice raises two events.
                this.iconSize = value;
                this.NotifyPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Subclasses can override this method to intercept notifications. CallerMemberName passes
        /// "IsSelected" or "IconSize" from the setters.
        /// </summary>
        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

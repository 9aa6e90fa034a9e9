using BrasaRio.Services.Models.Administration.Tags;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BrasaRio.Client.Core.Models.Tags
{
    /// <summary>
    /// Base Tag tree view model item
    /// </summary>
    public abstract class TagTreeBaseItem : INotifyPropertyChanged
    {
        /// <summary>
        /// The tag descriptor
        /// </summary>
        public TagDescriptor TagDescriptor { get; set; }

        /// <summary>
        /// Indicates if tag is protected - it cann't be removed
        /// </summary>
        public bool IsProtected { get; set; }

        /// <summary>
        /// Indicates if tag item is expanded
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { _isExpanded = value; NotifyPropertyChanged(); }
        }
        private bool _isExpanded;

        /// <summary>
        /// Indicates if tag item is selected
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; NotifyPropertyChanged(); }
        }
        private bool _isSelected;

        /// <summary>
        /// Indicates if tag is group
        /// </summary>
        public bool IsGroup { get; protected set; }

        /// <summary>
        /// Pointer to parent (Tag group)
        /// </summary>
        public TagGroupTreeViewItem Parent { get; set; }

        /// <summary>
        /// Event raised on property changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Private, so derived items can't raise PropertyChanged through it; IsExpanded and
        /// IsSelected call it when set. Bindings to the other properties won't see later changes.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The null-conditional call skips raising when nobody has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

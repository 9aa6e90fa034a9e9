namespace BrasaRio.Services.Models
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// History state for one tab. CurrentItem is held apart from the back and forward collections.
    /// </summary>
    public class NavigationHistory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationHistory" /> class.
        /// </summary>
        public NavigationHistory()
        {
            // All three collections start empty so callers can add at once. Replacing one through
            // its setter leaves observers of the old instance unaware.
            this.AllItems = new ObservableCollection<NavigationHistoryItem>();
            this.BackItems = new ObservableCollection<NavigationHistoryItem>();
            this.ForwardItems = new ObservableCollection<NavigationHistoryItem>();
        }

        /// <summary>
        /// Gets or sets the back items collection.
        /// </summary>
        public ObservableCollection<NavigationHistoryItem> AllItems { get; set; }

        /// <summary>
        /// Gets or sets the current item.
        /// </summary>
        public NavigationHistoryItem CurrentItem { get; set; }

        /// <summary>
        /// Gets or sets the back items collection.
        /// </summary>
        public ObservableCollection<NavigationHistoryItem> BackItems { get; set; }

        /// <summary>
        /// Gets or sets the forward items collection.
        /// </summary>
        public ObservableCollection<NavigationHistoryItem> ForwardItems { get; set; }
    }
}

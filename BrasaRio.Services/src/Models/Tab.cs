namespace BrasaRio.Services.Models
{
    using System;
    using Json;
    using Newtonsoft.Json;

    public class Tab
    {
        #region id and names

        /// <summary>
        /// TabId is the Guid that identifies the tab, the same type as UiPreferences.SelectedTabId.
        /// </summary>
        public Guid TabId { get; set; }

        /// <summary>
        /// Gets or sets tab name
        /// </summary>
        public string Name { get; set; }
        #endregion
        #region path or search condition

        /// <summary>
        /// Gets or sets path property.
        /// </summary>
        public string ViewId { get; set; }

        /// <summary>
        /// A tab shows either this Path or a search given by ViewId and Search.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this is admin tab.
        /// </summary>
        public bool IsAdmin { get; set; }
        public bool IsReadOnly { get; set; }
        #endregion
        #region other data

        /// <summary>
        /// Gets or sets the tab index. It is required for be able to get tab by index.
        /// </summary>
        public int Index { get; set; }
        /// <summary>
        /// Search holds a View. NavigationHistory below goes through NavigationHistoryConverter
        /// instead of default JSON handling.
        /// </summary>
        public View Search { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Tab"/> is loaded.
        /// </summary>
        public bool Loaded { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Tab"/> do load.
        /// </summary>
        public bool DoLoad { get; set; }
        #endregion
        #region history

        /// <summary>
        /// Gets or sets the navigation history.
        /// </summary>
        [JsonConverter(typeof(NavigationHistoryConverter))]
        public NavigationHistory NavigationHistory { get; set; }
        #endregion
    }
}

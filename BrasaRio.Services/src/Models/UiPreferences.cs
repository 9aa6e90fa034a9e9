namespace BrasaRio.Services.Models
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Stored UI settings. Collections left unset stay null, so readers must check them.
    /// </summary>
    public class UiPreferences
    {
        /// <summary>
        /// A two-level map from string keys to double values. Both levels are null until set.
        /// </summary>
        public Dictionary<string, Dictionary<string, double>> Columns { get; set; }

        public List<Tab> Tabs { get; set; }

        public List<QuickSearchListItem> RecentSearches { get; set; }

        /// <summary>
        /// ShownFolders and QuickLookBounds start non-null. Saved JSON that lacks them still leaves
        /// usable defaults after Newtonsoft.Json fills the object.
        /// </summary>
        public ShownFoldersPreferences ShownFolders { get; set; } = new ShownFoldersPreferences()
        {
            ShowEvery = false,
            ShowAdmin = false
        }; 

        public List<string> AwaitingFirstCheckInPaths { get; set; }

        /// <summary>
        /// Fully qualified because inside this namespace "Version" resolves to the Models.Version
        /// namespace.
        /// </summary>
        public System.Version SkipVersion { get; set; }

        /// <summary>
        /// Gets or sets the result of serverPluginsHash.ServerPluginsHash().
        /// This is used to determine if the user should re-load their browser plugins
        /// because The Administrator has updated them.
        /// </summary>
        public string ServerPluginsHash { get; set; }

        /// <summary>
        /// Gets or sets the id of curretnly selected tab
        /// </summary>
        public Guid? SelectedTabId { get; set; }

        /// <summary>
        /// Gets the <see cref="WindowBounds"/> of QuickLook window.
        /// </summary>
        public WindowBounds QuickLookBounds { get; set; } = new WindowBounds();
    }
}

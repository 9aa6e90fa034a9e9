namespace BrasaRio.Services.Models
{
    /// <summary>
    /// Settings of displaying admin folders.
    /// </summary>
    public class ShownFoldersPreferences
    {
        /// <summary>
        /// Gets or sets the value indicating whether admin folders must be shown.
        /// </summary>
        public bool ShowAdmin { get; set; }

        /// <summary>
        /// Gets or sets the value indicating whether admin folders must be shown even for current user
        /// </summary>
        public bool ShowEvery { get; set; }
    }
}

namespace BrasaRio.Services.Models.Version
{
    /// <summary>
    /// Document descriptor wihth check out info.
    /// </summary>
    internal class ObjectCheckoutInfo : ObjectDescriptor
    {
        /// <summary>
        /// Gets or sets the object check out user.
        /// </summary>
        internal string CheckedOutUsername { get; set; }

        /// <summary>
        /// Members are internal, so only this assembly reads or sets checkout state and file info.
        /// </summary>
        internal bool IsCheckedOut { get; set; }
        internal DownloadingFileInfo FileInfo { get; set; }
    }
}

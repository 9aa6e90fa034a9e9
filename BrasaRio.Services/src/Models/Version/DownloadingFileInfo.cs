namespace BrasaRio.Services.Models.Version
{
    using System;

    /// <summary>
    /// Contains properties of downloading file.
    /// </summary>
    public class DownloadingFileInfo
    {
        /// <summary>
        /// Gets or sets the last modified date of downloadable file.
        /// </summary>
        public DateTime? LastModified { get; set; }

        /// <summary>
        /// Gets or sets the length of downloadng file.
        /// </summary>
        public long ContentLength { get; set; }
    }
}

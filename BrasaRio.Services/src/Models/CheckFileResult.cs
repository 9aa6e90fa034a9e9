namespace BrasaRio.Services.Models
{
    using System;

    /// <summary>
    /// Snapshot of one file's state. Members not set keep their defaults: zero size,
    /// DateTimeOffset.MinValue dates and not read-only.
    /// </summary>
    public class CheckFileResult
    {
        /// <summary>
        /// Gets or sets a value indicating whether file exists.
        /// </summary>
        public bool Exists { get; set; }

        /// <summary>
        /// Gets or sets the size of file;
        /// </summary>
        public long FileSize { get; set; }

        /// <summary>
        /// Gets or sets the last modified date of file.
        /// </summary>
        public DateTimeOffset LastModified { get; set; }

        /// <summary>
        /// Gets or sets the date when file is created
        /// </summary>
        public DateTimeOffset Created { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether file is readonly or not
        /// </summary>
        public bool IsReadonly { get; set; }

        /// <summary>
        /// Gets or sets what is to be done with the local file; a download skips the file when it
        /// is CheckLocalFile.
        /// </summary>
        public CheckFileResultKind Result { get; set; }
    }
}

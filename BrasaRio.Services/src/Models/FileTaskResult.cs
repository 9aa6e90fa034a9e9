namespace BrasaRio.Services.Models
{
    using System;

    /// <summary>
    /// Per-file outcome of a background file task. Success, Cancel and Error are independent
    /// members, and nothing here keeps them consistent.
    /// </summary>
    internal class FileTaskResult
    {
        /// <summary>
        /// Gets or sets a value indicating whether progress need to be cancelled
        /// </summary>
        public bool Cancel { get; set; }

        /// <summary>
        /// Gets or sets an error associated with file upload
        /// </summary>
        public Exception Error { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether file is uploaded successfully
        /// </summary>
        public bool Success { get; set; }

        public ObjectDescriptor Document { get; set; }
    }
}

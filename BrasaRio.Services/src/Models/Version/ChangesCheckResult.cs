namespace BrasaRio.Services.Models.Version
{
    using System.Collections.Generic;

    /// <summary>
    /// Result of checking changes in specified files.
    /// </summary>
    public class ChangesCheckResult
    {
        /// <summary>
        /// Gets or sets the list of changed descriptors.
        /// </summary>
        public List<NamedObjectDescriptor> ChangedObjects { get; set; }

        /// <summary>
        /// Gets or sets the list of unchanged descriptors.
        /// </summary>
        public List<NamedObjectDescriptor> UnchangedObjects { get; set; }

        /// <summary>
        /// Gets or sets the document that is not found.
        /// </summary>
        public List<NamedObjectDescriptor> NotFoundObjects { get; set; }

        /// <summary>
        /// Gets or sets the folders where nested objects are checked out.
        /// </summary>
        public List<NamedObjectDescriptor> CheckedOutFolders { get; set; }

        /// <summary>
        /// Gets or sets the documents that are changed but not found on server.
        /// </summary>
        public List<NamedObjectDescriptor> NotFoundLocallyObjects { get; set; }

        /// <summary>
        /// Gets or sets the objects that are locked.
        /// </summary>
        public List<NamedObjectDescriptor> LockedObjects { get; set; }
    }
}

namespace BrasaRio.Services.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// Two lists: objects that can be restored, and documents already present with the same name.
    /// </summary>
    public class RestoreCheckResult
    {
        /// <summary>
        /// Gets or sets the restorable object decriptors when restring documents from trash.
        /// </summary>
        public List<ObjectDescriptor> RestorableObjects { get; set; }

        /// <summary>
        /// Gets or sets the existing object (document) descriptors with same Name and ParentName (if specified).
        /// </summary>
        public List<NamedObjectDescriptor> ExistingDocuments { get; set; }
    }
}

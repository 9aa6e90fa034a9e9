namespace BrasaRio.Services.Models.Version
{
    using System.Collections.Generic;
    using Tags;

    /// <summary>
    /// Containes prepared files for check in.
    /// </summary>
    public class CheckInPreparedResult
    {
        /// <summary>
        /// Gets or sets the prepared objects for check-in.
        /// </summary>
        public List<ObjectDescriptor> PreparedObjects { get; set; }

        /// <summary>
        /// Gets or sets the tags to update.
        /// </summary>
        /// <remarks>
        /// Listed in <see cref="PreparedObjects"/> only needs tags to update. No new tags.
        /// </remarks>
        public List<UpdateObjectTags> UpdateTags { get; set; }

        /// <summary>
        /// Gets or sets the not check in.
        /// </summary>
        public List<ObjectDescriptor> NotCheckInObjects { get; set; }

        /// <summary>
        /// Null until set. Callers must check for null before enumerating it.
        /// </summary>
        public List<ObjectDescriptor> ChangedContentDocuments { get; set; }

        /// <summary>
        /// Gets the folders to create.
        /// </summary>
        public List<ObjectDescriptor> FoldersToCreate { get; set; }

        /// <summary>
        /// Gets the documents to add.
        /// </summary>
        public List<ObjectDescriptor> DocumentsToAdd { get; set; }

        /// <summary>
        /// Tag values keyed by string. The key must match the identifier the caller looks values up
        /// by.
        /// </summary>
        public Dictionary<string, TagValue> TagValues { get; set; }

        /// <summary>
        /// InitialDocuments is kept as a separate list from DocumentsToAdd and PreparedObjects.
        /// </summary>
        public List<ObjectDescriptor> InitialDocuments { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether tags were applied to all items
        /// </summary>
        public bool IsAppliedToAll { get; set; }

        /// <summary>
        /// Check whether tag update is requested for particular object (both documents and folders can be)
        /// </summary>
        /// <param name="objectDescriptor">The object descriptor to be checked</param>
        /// <returns>true if it's requested to update tags for selected object, false otherwise</returns>
        public bool IsTagUpdatedForObject(ObjectDescriptor objectDescriptor)
        {
            // A null UpdateTags gives false. An entry with a null ObjectToUpdate, or a null
            // objectDescriptor, throws NullReferenceException.
            return this.UpdateTags?.Find(
                tag => tag.ObjectToUpdate.Path == objectDescriptor.Path) != null;
        }
    }
}

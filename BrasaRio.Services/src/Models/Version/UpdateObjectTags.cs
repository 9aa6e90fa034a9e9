namespace BrasaRio.Services.Models.Version
{
    using System.Collections.Generic;
    using Tags;

    /// <summary>
    /// Holds document descriptor with tags to update.
    /// </summary>
    public class UpdateObjectTags
    {
        /// <summary>
        /// Gets or sets the changed document descriptor.
        /// </summary>
        public ObjectDescriptor ObjectToUpdate { get; set; }

        /// <summary>
        /// Gets or sets the name of object to update.
        /// Null if no need to update.
        /// </summary>
        public string NewName { get; set; }

        /// <summary>
        /// Gets or sets the OLD name of the object - used when creating a rename flow for older servers.
        /// </summary>
        public string OldName { get; set; }

        /// <summary>
        /// Gets the set tags.
        /// </summary>
        public List<TagValue> SetTags { get; set; }

        /// <summary>
        /// Gets the remove tags.
        /// </summary>
        public List<string> RemoveTags { get; set; }
    }
}

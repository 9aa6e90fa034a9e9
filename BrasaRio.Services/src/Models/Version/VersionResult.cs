namespace BrasaRio.Services.Models.Version
{
    using System.Collections.Generic;

    /// <summary>
    /// Contains version of document.
    /// </summary>
    public class VersionResult
    {
        /// <summary>
        /// Gets or sets the changed objects.
        /// </summary>
        public List<ObjectDescriptor> ChangedObjects { get; set; }

        /// <summary>
        /// No using for the tags namespace here, so TagValue is reached as Tags.TagValue.
        /// </summary>
        public Dictionary<string, Tags.TagValue> TagValues { get; set; }
    }
}

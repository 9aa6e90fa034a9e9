using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Tags;
using System.Collections.Generic;

namespace BrasaRio.Client.Core.Models.Tags
{
    /// <summary>
    /// Update tags result
    /// </summary>
    public class UpdateTagsResult
    {
        /// <summary>
        /// Indicates if applu to all is checked
        /// </summary>
        public bool ApplyToAll { get; set; }

        /// <summary>
        /// List of object that should be renamed
        /// </summary>
        public List<ObjectToRename> RenameObjects { get; set; } = new List<ObjectToRename>();

        /// <summary>
        /// List of objects with their tags
        /// </summary>
        public List<ObjectsTags> ObjectsTags { get; set; } = new List<ObjectsTags>();

        /// <summary>
        /// Dictionary of tag values to apply if checked Apply to all
        /// </summary>
        public Dictionary<string, TagValue> ApplyToAllTagValues { get; set; } = new Dictionary<string, TagValue>();
    }
}

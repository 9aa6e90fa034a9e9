namespace BrasaRio.Services.Models
{
    using System.Collections.Generic;
    using BrasaRio.Services.Models.Tags;
    using BrasaRio.Services.Models.Version;

    /// <summary>
    /// Builds on UpdateObjectTags, so it also carries ObjectToUpdate, renames and tag changes
    /// alongside the folder layout settings.
    /// </summary>
    public class FolderProperties : UpdateObjectTags
    {
        /// <summary>
        /// Gets or sets the document tags.
        /// </summary>
        public List<FileMetatag> DocumentTags { get; set; }
        /// <summary>
        /// ColumnIds holds plain string identifiers, kept apart from the DocumentTags descriptors.
        /// </summary>
        public List<string> ColumnIds { get; set; }
        
        /// <summary>
        /// Gets or sets the properties.
        /// </summary>
        public List<string> FolderTagsOrder { get; set; }

        /// <summary>
        /// Gets or sets the template path.
        /// </summary>
        /// <value>
        /// The template path.
        /// </value>
        public string TemplatePath { get; set; }
    }
}

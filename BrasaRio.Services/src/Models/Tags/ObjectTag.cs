namespace BrasaRio.Services.Models.Tags
{
    using System;
    using System.Collections.Generic;
    using Abstracts.Tags;

    /// <summary>
    /// Document tag model
    /// </summary>
    public class ObjectTag : FolderDocumentTag
    {
        /// <summary>
        /// An empty tag: the flags are false, Type keeps its default and PossibleValues stays null
        /// until set. IsRequired and IsInherited come from FolderDocumentTag.
        /// </summary>
        public ObjectTag()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectTag" /> class.
        /// </summary>
        /// <param name="descriptor">The descriptor of column</param>
        public ObjectTag(ITagDescriptor descriptor)
            : base(descriptor)
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether tag is picklist.
        /// </summary>
        public bool IsPicklist { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether tag is multiline.
        /// </summary>
        public bool IsMultiline { get; set; }

        /// <summary>
        /// Gets or sets tag data type.
        /// </summary>
        public TagType Type { get; set; }

        /// <summary>
        /// Gets or sets the avaiable to set tag values
        /// </summary>
        public List<PickListValue> PossibleValues { get; set; }
    }
}

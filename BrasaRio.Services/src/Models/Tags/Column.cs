namespace BrasaRio.Services.Models.Tags
{
    using System;
    using Abstracts.Tags;

    /// <summary>
    /// Tag descriptor used for browse docments and folders grids.
    /// </summary>
    public class Column : BaseTagDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Column" /> class.
        /// </summary>
        public Column()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Column" /> class.
        /// </summary>
        /// <param name="descriptor">The descriptor of column</param>
        public Column(ITagDescriptor descriptor)
            : base(descriptor)
        {
        }

        /// <summary>
        /// Copies the tag's descriptor fields and then takes Type from its TypeDefinition.
        /// </summary>
        public Column(ITag tag)
            : base(tag.Descriptor)
        {
            if (tag == null)
            {
                throw new ArgumentNullException(nameof(tag));
            }

            this.Type = tag.TypeDefinition.Type;
        }

        /// <summary>
        /// Keeps TagType's default value when a column is built from a descriptor alone.
        /// </summary>
        public TagType Type { get; set; }
    }
}

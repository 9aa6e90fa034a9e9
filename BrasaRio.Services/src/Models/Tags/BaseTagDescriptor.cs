namespace BrasaRio.Services.Models.Tags
{
    using Administration.Tags;
    using Abstracts.Tags;

    /// <summary>
    /// Base class for tags
    /// </summary>
    public abstract class BaseTagDescriptor : ITagDescriptor
    {
        /// <summary>
        /// Every property forwards to this wrapped TagDescriptor. It is created in the constructor
        /// and never replaced.
        /// </summary>
        private readonly TagDescriptor descriptor;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseTagDescriptor"/> class.
        /// </summary>
        protected BaseTagDescriptor()
        {
            // An empty descriptor, so every property starts at TagDescriptor's own defaults.
            this.descriptor = new TagDescriptor();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseTagDescriptor"/> class.
        /// </summary>
        /// <param name="sourceDescriptor">The source descriptor.</param>
        protected BaseTagDescriptor(ITagDescriptor sourceDescriptor)
        {
            // Copies only Name, Namespace, DisplayName and FilePath. Id and InternalName have no
            // setter here, so they read as a fresh TagDescriptor holds them. DisplayName falls
            // back to Name when the source has none. Copying means later changes to the source do
            // not show through. A null sourceDescriptor throws NullReferenceException.
            this.descriptor = new TagDescriptor
                                  {
                                      Name = sourceDescriptor.Name,
                                      Namespace = sourceDescriptor.Namespace,
                                      DisplayName = sourceDescriptor.DisplayName ?? sourceDescriptor.Name,
                                      FilePath = sourceDescriptor.FilePath
                                  };
        }

        /// <summary>
        /// The identifier of tag descriptor (optional)
        /// </summary>
        public string Id => this.descriptor.Id;

        /// <summary>
        /// The internal name of document (optional)
        /// </summary>
        public string InternalName => this.descriptor.InternalName;

        /// <summary>
        /// The namespace of tag descriptor (optional)
        /// </summary>
        public string Namespace
        {
            get
            {
                return this.descriptor.Namespace;
            }

            set
            {
                this.descriptor.Namespace = value;
            }
        }

        /// <summary>
        /// The name of tag descriptor (optional). In other words - unique name.
        /// </summary>
        public string Name
        {
            get
            {
                return this.descriptor.Name;
            }

            set
            {
                this.descriptor.Name = value;
            }
        }

        /// <summary>
        /// The diplay name of tag descriptor (optional)
        /// </summary>
        public string DisplayName
        {
            get
            {
                return this.descriptor.DisplayName;
            }

            set
            {
                this.descriptor.DisplayName = value;
            }
        }

        /// <summary>
        /// Gets or sets path of parent folder
        /// </summary>
        public string FilePath
        {
            get
            {
                return this.descriptor.FilePath;
            }

            set
            {
                this.descriptor.FilePath = value;
            }
        }
    }
}

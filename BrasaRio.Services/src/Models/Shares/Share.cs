namespace BrasaRio.Services.Models.Shares
{
    using System;

    /// <summary>
    /// Object for sharing document, containing public sharing properties.
    /// </summary>
    public class Share
    {
        /// <summary>
        /// Gets or sets the document DocumentID tag value.
        /// </summary>
        public string BrasarioId { get; set; }

        /// <summary>
        /// Gets or sets the title of share.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the token.
        /// </summary>
        public string Hash { get; set; }

        /// <summary>
        /// Gets or sets the share recipient (email address).
        /// </summary>
        public string Recipient { get; set; }

        /// <summary>
        /// Gets or sets the shared object descriptor.
        /// </summary>
        public SharedObjectDescriptor SharedObject { get; set; }
        /// <summary>
        /// The setter is internal, so only this assembly assigns Path. With Newtonsoft.Json's
        /// default settings a non-public setter is skipped, so Path stays unset after reading a
        /// Share from JSON. ExpiryDate is a non-nullable DateTime and reads as DateTime.MinValue
        /// when unset.
        /// </summary>
        public string Path { get; internal set; }

        /// <summary>
        /// Gets or sets the document expiry date.
        /// </summary>
        public DateTime ExpiryDate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether descendant versions shoud be accessible.
        /// </summary>
        public bool AddVersions { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether user is allowed to view version history.
        /// </summary>
        public bool ShowVersionHistory { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether folder descendants shoud be accessible.
        /// </summary>
        public bool AddDocuments { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether share is secure with password.
        /// </summary>
        public bool HasPassword { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether model is secure with old password.
        /// </summary>
        public bool UseOldPassword { get; set; }

        /// <summary>
        /// Gets or sets the share password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the share url.
        /// </summary>
        public string Url { get; set; }
    }
}

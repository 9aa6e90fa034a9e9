namespace BrasaRio.Services.Models.Shares
{
    using System;

    /// <summary>
    /// Single entry in shares list.
    /// </summary>
    public class ShareListItem : ObjectDescriptor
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
        /// Gets or sets the document expiry date.
        /// </summary>
        public DateTime ExpiryDate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether list item should be deleted (because of admin rights revoking).
        /// </summary>
        public bool IsDeleted { get; set; }
    }
}

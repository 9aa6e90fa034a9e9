namespace BrasaRio.Client.Core.Models.Shares
{
    /// <summary>
    /// Share List Item Descriptor
    /// </summary>
    public class ShareListItem : BrasaRio.Services.Models.Shares.ShareListItem
    {
        /// <summary>
        /// Action
        /// </summary>
        public string Action { get; set; }
    }
}

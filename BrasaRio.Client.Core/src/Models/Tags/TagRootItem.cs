namespace BrasaRio.Client.Core.Models.Tags
{
    /// <summary>
    /// Root item for acvailable tags dialog tree
    /// </summary>
    public class TagRootItem : TagGroupTreeViewItem
    {
        /// <summary>
        /// C-tor
        /// </summary>
        public TagRootItem()
        {
        }
    }
}

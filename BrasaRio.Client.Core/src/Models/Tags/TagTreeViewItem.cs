namespace BrasaRio.Client.Core.Models.Tags
{
    /// <summary>
    /// Tag tree view model item 
    /// </summary>
    public class TagTreeViewItem : TagTreeBaseItem
    {
        /// <summary>
        /// C-tor
        /// </summary>
        public TagTreeViewItem()
        {
            // Sets the same flag as the group constructor, so the protected setter decides the
            // item kind at construction.
            IsGroup = false;
        }
    }
}

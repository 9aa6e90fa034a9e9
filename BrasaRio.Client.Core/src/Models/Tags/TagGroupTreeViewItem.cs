using System.Collections.ObjectModel;

namespace BrasaRio.Client.Core.Models.Tags
{
    /// <summary>
    /// Tag group tree view model item 
    /// </summary>
    public class TagGroupTreeViewItem : TagTreeBaseItem
    {
        /// <summary>
        /// C-tor
        /// </summary>
        public TagGroupTreeViewItem()
        {
            // Set here because the setter is protected, which makes a group item always report
            // itself as a group.
            IsGroup = true;
        }
        /// <summary>
        /// Left null by the constructor, so it must be assigned before children are added.
        /// </summary>
        public ObservableCollection<TagTreeBaseItem> Children { get; set; }
    }
}

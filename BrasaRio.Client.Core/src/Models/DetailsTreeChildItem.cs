/*
 * A titled details tree node that holds child details items.
 */
using System.Collections.Generic;

namespace BrasaRio.Client.Core.Models
{
    public class DetailsTreeChildItem : DetailsTreeItem
    {
        public DetailsTreeChildItem()
        {
            // Starts empty, so a new node accepts additions without a null check.
            Children = new List<DetailsTreeItem>();
        }

        public string Title { get; set; }
        
        public IList<DetailsTreeItem> Children { get; set; }
    }
}

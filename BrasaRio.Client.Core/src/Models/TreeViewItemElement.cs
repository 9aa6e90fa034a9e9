/*
 * A tree node with level, expansion and children properties, none of which raise change
 * notifications.
 */
using System.Collections.Generic;
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Core.Models
{
    public class TreeViewItemElement : ListViewItem
    {
        public int Level { get; set; }

        public bool IsExpanded { get; set; }

        public bool HasChildren { get; set; }

        public List<TreeViewItemElement> Children { get; set; }

        public TreeViewItemElement()
        {
        }

        /// <summary>
        /// Copies only the name, check-out state and path from a services item. Level, HasChildren
        /// and Children keep their defaults, so Children is null.
        /// </summary>
        public TreeViewItemElement(BrasaRio.Services.Models.ListViewItem item)
        {
            Name = item.Name;
            IsCheckedOut = item.IsCheckedOut;
            Path = item.Path;
        }
    }
}

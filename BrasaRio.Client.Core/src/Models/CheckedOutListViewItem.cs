/*
 * A client list item with a local-change flag and checked-out and changed counters.
 */
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Core.Models
{
    public class CheckedOutListViewItem : ListViewItem
    {
        public bool IsChangedLocally { get; set; }

        public int CheckedOutCounter { get; set; }

        public int ChangedCounter { get; set; }
    }
}

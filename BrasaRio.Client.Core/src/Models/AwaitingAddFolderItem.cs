/*
 * A client list view item that adds an integer AddedCounter property.
 */
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Core.Models
{
    public class AwaitingAddFolderItem : ListViewItem
    {
        public int AddedCounter { get; set; }
    }
}

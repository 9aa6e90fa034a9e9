/*
 * Identifies the list element and share to edit, with create-new and read-only flags.
 */
using BrasaRio.Services.Models.Shares;

namespace BrasaRio.Client.Core.Models
{
    public class EditShareParameters
    {
        public ListViewItemElement Item { get; set; }
        public ShareListItem Share { get; set; }
        public bool CreateNew { get; set; }
        public bool IsReadOnly { get; set; }
    }
}

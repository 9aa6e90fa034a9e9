/*
 * A request to open a list file: a tab action, the checked-out user, and the double-click
 * behaviour type.
 */
using BrasaRio.Services.Models.Preferences;

namespace BrasaRio.Client.Core.Models
{
    public class OpenFileParameters
    {
        public TabAction Action { get; set; }
        public string CheckedOutBy { get; set; }
        public ActionOnFileDoubleClickType DoubleClickType { get; set; }
        public ListViewItemElement File { get; set; }
    }
}

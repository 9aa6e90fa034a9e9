/*
 * Extends the services list view item with an Action string.
 */
namespace BrasaRio.Client.Core.Models
{
    public class ListViewItem : BrasaRio.Services.Models.ListViewItem
    {
        public string Action { get; set; }
    }
}

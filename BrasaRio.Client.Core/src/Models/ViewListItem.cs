/*
 * Extends the services view list item with an Action string.
 */
namespace BrasaRio.Client.Core.Models
{
    public class ViewListItem : BrasaRio.Services.Models.ViewListItem
    {
        public string Action { get; set; }
    }
}

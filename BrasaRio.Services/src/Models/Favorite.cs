/*
 * A named object list item extended with an integer Order.
 */
namespace BrasaRio.Services.Models
{
    public class Favorite : ObjectListItem
    {
        public int Order { get; set; }
    }
}

/*
 * Four movement directions with implicit values 0 to 3.
 */
namespace BrasaRio.Client.Core.Models
{
    public enum Movement
    {
        Up,
        Down,
        Inside,
        Outside
    }
}

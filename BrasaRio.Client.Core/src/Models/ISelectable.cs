/*
 * Gives any model a readable and writable selection flag.
 */
namespace BrasaRio.Client.Core.Models
{
    public interface ISelectable
    {
        bool IsSelected { get; set; }
    }
}

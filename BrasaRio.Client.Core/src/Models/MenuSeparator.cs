/*
 * A member-less MenuItem subtype used to mark separator entries.
 */
namespace BrasaRio.Client.Core.Models
{
    public class MenuSeparator: MenuItem
    {
    }
}

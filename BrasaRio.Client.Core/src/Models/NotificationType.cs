/*
 * Three notification kinds: Warning (0), Error (1), General (2).
 */
namespace BrasaRio.Client.Core.Models
{
    public enum NotificationType
    {
        Warning,
        Error,
        General
    }
}

/*
 * Kinds of notification: warning, error or general.
 */
namespace BrasaRio.Pipeline.AddInViews.Messages
{
    public enum NotificationType
    {
        Warning,
        Error,
        General
    }
}

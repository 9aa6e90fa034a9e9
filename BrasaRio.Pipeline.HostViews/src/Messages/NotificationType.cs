/*
 * The severity passed to IPluginApi.ShowNotification along with a title and message.
 */
namespace BrasaRio.Pipeline.HostViews.Messages
{
    public enum NotificationType
    {
        Warning,
        Error,
        General
    }
}

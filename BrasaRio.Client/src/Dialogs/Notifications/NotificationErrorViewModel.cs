/*
 * Error notification view model that adds nothing to the inherited title and message.
 */
namespace BrasaRio.Client.Dialogs.Notifications
{
    public class NotificationErrorViewModel : BaseNotificationViewModel
    {
        public NotificationErrorViewModel()
        {
        }
    }
}

/*
 * General notification view model that adds nothing to the inherited title and message.
 */
namespace BrasaRio.Client.Dialogs.Notifications
{
    public class NotificationGeneralViewModel : BaseNotificationViewModel
    {
        public NotificationGeneralViewModel()
        {
        }
    }
}

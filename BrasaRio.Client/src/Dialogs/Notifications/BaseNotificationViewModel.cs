/*
 * Base view model holding the title and message text shared by the error, general and warning
 * notification view models.
 */
using Caliburn.Micro;

namespace BrasaRio.Client.Dialogs.Notifications
{
    public class BaseNotificationViewModel : PropertyChangedBase
    {
        public string Title
        {
            get;
            set;
        }

        public string Message
        {
            get;
            set;
        }
    }
}

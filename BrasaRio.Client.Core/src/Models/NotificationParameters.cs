/*
 * Title and message text for a notification.
 */
namespace BrasaRio.Client.Core.Models
{
    public class NotificationParameters
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }
}

/*
 * Message payload that carries the text, title and type of a notification to be shown.
 */
using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Core.Messages
{
    public class ShowNotificationRequsted : IMessage
    {
        public string Message { get; set; }
        public string Title { get; set; }
        public NotificationType Type { get; set; }
    }
}

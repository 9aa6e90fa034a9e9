using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Abstracts;
using System;
using System.Threading;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Message containing information for notification window
    /// </summary>
    public class ShowNotificationRequested : IMessage
    {
        /// <summary>
        /// The expiration time of notification
        /// </summary>
        public TimeSpan ExpirationTime { get; set; } = Timeout.InfiniteTimeSpan;

        /// <summary>
        /// The message of notification
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// The title of notification
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The notification type
        /// </summary>
        public NotificationType Type { get; set; }
    }
}

/*
 * Turns warning, error, general and download-quota notices into ShowNotificationRequested messages
 * on the message hub, with the notification type set by each method.
 */
using System;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Services.Abstracts;
using Properties = BrasaRio.Localizations.Properties.Core;
using BrasaRio.Client.Core.Models;

namespace BrasaRio.Client.Core.Concrete.Helpers
{
  public class NotificationHelper : INotificationHelper
  {
    private readonly IMessageHub messageHub;

    public NotificationHelper(IMessageHub messageHub)
    {
      this.messageHub = messageHub;
    }

    public void ShowWarning(string body, string title)
    {
      // Each double space in the body becomes a line break; a null body stays null.
      string newBody = body?.Replace("  ", Environment.NewLine);
      messageHub.Publish(new ShowNotificationRequested { Message = newBody, Title = title, Type = NotificationType.Warning });
    }

    public void ShowError(string body, string title)
    {
      string newBody = body?.Replace("  ", Environment.NewLine);
      messageHub.Publish(new ShowNotificationRequested { Message = newBody, Title = title, Type = NotificationType.Error });
    }

    public void ShowDownloadQuotaMessage() 
    {
      // The localized text gets Environment.NewLine as its first format argument.
      string newBody = string.Format(Properties.CoreTerms.NotificationHelper_Text_ExceededLimitForTheDocumentsYouCanDownload, Environment.NewLine);
      var title = Properties.CoreTerms.NotificationHelper_Text_DownloadQuotaExceeded;

      messageHub.Publish(new ShowNotificationRequested { Message = newBody, Title = title, Type = NotificationType.Error });
      // A second message flags the quota as exceeded for other subscribers of the hub.
      messageHub.Publish(new DownloadQuotaMessage { IsDownloadQuotaExceeded = true });
    }

    public void ShowGeneralMessage(string body, string title)
    {
      string newBody = body?.Replace("  ", Environment.NewLine);
      messageHub.Publish(new ShowNotificationRequested { Message = newBody, Title = title, Type = NotificationType.General });
    }
  }
}

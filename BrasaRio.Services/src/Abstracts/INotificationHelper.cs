/*
 * Shows warnings, errors and general messages, each with a body and a title, plus a parameterless
 * download-quota message.
 */
namespace BrasaRio.Services.Abstracts
{
    public interface INotificationHelper
    {
        void ShowWarning(string body, string title);

        void ShowError(string body, string title);

        void ShowDownloadQuotaMessage();

        void ShowGeneralMessage(string body, string title);
    }
}

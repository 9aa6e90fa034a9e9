/*
 * Sends mail either as a Mail or as a MailAsAttachment.
 */
using System.Threading.Tasks;
using BrasaRio.Services.Models.Mails;

namespace BrasaRio.Services.Abstracts
{
    public interface IMailService
    {
        Task Send(MailAsAttachment mailAsAttachment);

        Task Send(Mail mail);
    }
}

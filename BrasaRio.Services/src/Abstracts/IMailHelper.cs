/*
 * Sends a Mail and extracts attachments from a local file, given a dictionary of cache paths.
 */
using System.Collections.Generic;
using BrasaRio.Services.Models.Mails;

namespace BrasaRio.Services.Abstracts
{
    public interface IMailHelper
    {
        void SendMail(Mail mail);

        void ExtractAttachments(string localName, Dictionary<string, string> cachepathes);
    }
}

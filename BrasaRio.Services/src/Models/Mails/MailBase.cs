/*
 * Fields common to every mail: sender, subject, body and a list of recipient strings.
 */
using System.Collections.Generic;

namespace BrasaRio.Services.Models.Mails
{
    public abstract class MailBase
    {
        public string From { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public List<string> To { get; set; }
    }
}

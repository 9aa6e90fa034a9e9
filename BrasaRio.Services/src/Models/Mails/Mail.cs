/*
 * Mail message that adds an HTML-body flag and attachment path strings.
 */
using System.Collections.Generic;

namespace BrasaRio.Services.Models.Mails
{
    public class Mail : MailBase
    {
        public bool IsBodyHtml { get; set; }

        public List<string> Attachments { get; set; }
    }
}

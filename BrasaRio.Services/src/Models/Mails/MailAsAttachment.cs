/*
 * Mail whose payload is a list of object descriptors to send.
 */
using System.Collections.Generic;

namespace BrasaRio.Services.Models.Mails
{
    public class MailAsAttachment : MailBase
    {
        public List<ObjectDescriptor> ItemsToSend { get; set; }
    }
}

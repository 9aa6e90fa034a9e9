/*
 * Sends mail either as given or with selected repository items attached, syncing each item to
 * local storage first. Documents are attached from their local copies, folders are synced and
 * zipped, and the mail goes out only if at least one attachment path was gathered.
 */
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Concrete.Internal;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Mails;
using Serilog;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BrasaRio.Services.Concrete
{
    public class MailService : BaseService, IMailService
    {
        private readonly WebDavHelper webDavHelper;
        private readonly IFileSystemHelper fileSystemHelper;
        private readonly IMailHelper mailHelper;

        public MailService(IContext context, ILogger logger, WebDavHelper webDavHelper, IFileSystemHelper fileSystemHelper, IMailHelper mailHelper) : base(context, logger)
        {
            this.fileSystemHelper = fileSystemHelper;
            this.webDavHelper = webDavHelper;
            this.mailHelper = mailHelper;
        }

        public async Task Send(MailAsAttachment mailAsAttachment)
        {
            var mail = new Mail 
            {
                From = mailAsAttachment.From,
                Body = mailAsAttachment.Body,
                Subject = mailAsAttachment.Subject,
                To = mailAsAttachment.To
            };

            var pathes = new List<string>();

            // Anything neither a document nor Invalid counts as a folder, and Invalid items are
            // never attached.
            var folders = mailAsAttachment.ItemsToSend.FindAll(d => d.Type != ObjectType.Document && d.Type != ObjectType.Invalid);
            var documents = mailAsAttachment.ItemsToSend.FindAll(d => d.Type == ObjectType.Document);
            foreach (var document in documents)
            {
                // A document that IsChildOf any selected folder is not attached on its own; only
                // the folder, zipped below, is added.
                if (!folders.Any(f => document.IsChildOf(f)))
                {
                    await webDavHelper.SyncDocument(document, false).ConfigureAwait(false);
                    pathes.Add(this.fileSystemHelper.LocalName(document));
                }
            }

            foreach (var folder in folders)
            {
                await webDavHelper.SyncFolder(folder, false).ConfigureAwait(false);
            
                var zipFile = this.fileSystemHelper.ZipFolder(this.fileSystemHelper.LocalName(folder));
                // A null or empty zip path adds no attachment for that folder.
                if (!string.IsNullOrEmpty(zipFile))
                {
                    pathes.Add(zipFile);
                }
            }

            mail.Attachments = pathes;
            // With no attachments the mail is not sent at all and the method finishes without
            // error.
            if (pathes.Count > 0)
            {
                this.mailHelper.SendMail(mail);    
            }
        }

        public Task Send(Mail mail)
        {
            // SendMail is called synchronously; the returned task is already completed.
            this.mailHelper.SendMail(mail);
            return Task.FromResult(0);
        }
    }
}

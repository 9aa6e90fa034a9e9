using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Reactive.Linq;
using System.Threading.Tasks;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Client;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models.Mails;
using BrasaRio.Services.Models.Preferences;
using MimeKit;
using MsgReader.Outlook;
using Serilog;
using Attachment = MsgReader.Outlook.Storage.Attachment;

namespace BrasaRio.Client.Helpers;

public class MailHelper : IMailHelper
{
    private readonly ILogger logger;
    private readonly IFileSystemHelper fileSystemHelper;
    private readonly Lazy<IDialogsService> dialogsService;
    private readonly IMetadataHelper metadataHelper;
    private readonly IPreferencesService preferencesService;
    private bool removeAttachedFileMetadata;

    public MailHelper(ILogger logger, IFileSystemHelper fileSystemHelper, Lazy<IDialogsService> dialogsService, IMetadataHelper metadataHelper, IPreferencesService preferencesService, IMessageHub messageHub)
    {
        this.logger = logger;
        this.fileSystemHelper = fileSystemHelper;
        this.dialogsService = dialogsService;
        this.metadataHelper = metadataHelper;
        this.preferencesService = preferencesService;
        messageHub.Messages<CommonChangeRequest>().Where((CommonChangeRequest x) => x.Action == CommonAction.PreferencesChangeRequested).Subscribe(async delegate
        {
            await UpdatePreferences();
        });
        Task.Run(UpdatePreferences);
    }

    private async Task UpdatePreferences()
    {
        removeAttachedFileMetadata = (await preferencesService.Load()).RemoveAttachedFileMetadata;
    }

    /// <summary>
    /// Every attachment is checked before Outlook is started, so a missing file stops the send
    /// before any mail window opens.
    /// </summary>
    public void SendMail(Mail mail)
    {
        if (mail == null)
        {
            throw new ArgumentNullException("mail");
        }

        if (mail.Attachments != null && mail.Attachments.Count > 0)
        {
            foreach (string attachment in mail.Attachments)
            {
                if (File.Exists(attachment))
                {
                    if (removeAttachedFileMetadata)
                    {
                        // Metadata is stripped from the file on disk itself, not from a copy.
                        metadataHelper.RemoveMetadata(attachment);
                    }
                }
                else
                {
                    throw new ApplicationException(string.Format(ClientTerms.MailHelper_Message_CantAccessAttachment, attachment));
                }
            }
        }

        Microsoft.Office.Interop.Outlook.Application application = null;
        try
        {
            // The installed Outlook is created through COM; when that fails the user is told
            // Outlook is required and nothing further happens.
            Type typeFromCLSID = Marshal.GetTypeFromCLSID(new Guid("0006F03A-0000-0000-C000-000000000046"));
            application = (Microsoft.Office.Interop.Outlook.Application)Activator.CreateInstance(typeFromCLSID);
        }
        catch
        {
            dialogsService.Value.Open(Dialog.Information, new InformationParameters
            {
                Title = ClientTerms.MailHelper_Title_Outlook,
                Text = ClientTerms.MailHelper_Text_RequiresOutlookInstallingOnYourComputer,
                ButtonText = ClientTerms.Common_Button_Close
            });
        }

        if (application != null)
        {
            Microsoft.Office.Interop.Outlook.MailItem mailItem = application.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem) as Microsoft.Office.Interop.Outlook.MailItem;
            if (mailItem != null)
            {
                mailItem.Subject = mail.Subject;
                mailItem.Body = mail.Body;
                // The body is shown as HTML.
                mailItem.BodyFormat = Microsoft.Office.Interop.Outlook.OlBodyFormat.olFormatHTML;
                if (mail.Attachments != null)
                {
                    foreach (string attachment2 in mail.Attachments)
                    {
                        // Short paths are passed so long file names are accepted by Outlook.
                        mailItem.Attachments.Add(fileSystemHelper.ShortPath(attachment2), Type.Missing, Type.Missing, Type.Missing);
                    }
                }

                if (mail.To != null && mail.To.Count > 0)
                {
                    foreach (string to in mail.To)
                    {
                        mailItem.Recipients.Add(to);
                    }
                }

                ((Microsoft.Office.Interop.Outlook._MailItem)mailItem).Display(mailItem);
            }
        }
    }

    /// <summary>
    /// Writes each attachment whose file name is a key in cachePaths to the mapped path;
    /// attachments without a mapping are skipped.
    /// </summary>
    public void ExtractAttachments(string fileName, Dictionary<string, string> cachePaths)
    {
        try
        {
            // The extension comparison ignores case, so ".EML" and ".Msg" are handled too.
            if (string.Equals(fileSystemHelper.FileExtension(fileName), ".eml", StringComparison.OrdinalIgnoreCase))
            {
                MimeMessage mimeMessage = MimeMessage.Load(fileName);
                List<MimeEntity> list = mimeMessage.Attachments.ToList();
                // Inline body parts are handled too, because pictures embedded in the body are not
                // listed among attachments.
                List<MimeEntity> list2 = mimeMessage.BodyParts.Where((MimeEntity p) => p.ContentDisposition?.Disposition == "inline").ToList();
                if (!list.Any() && !list2.Any())
                {
                    return;
                }

                foreach (MimeEntity item in list)
                {
                    // The name from the content disposition is preferred, with the content type
                    // name used when it is missing.
                    string key = item.ContentDisposition?.FileName ?? item.ContentType.Name;
                    if (key != null && cachePaths.TryGetValue(key, out var value))
                    {
                        string parentPath = fileSystemHelper.GetParentPath(value);
                        // The target folder is created first so File.Create does not fail on a
                        // missing directory.
                        if (!fileSystemHelper.CheckFolder(parentPath))
                        {
                            fileSystemHelper.CreateFolder(parentPath);
                        }
                        SaveAttachmentOfEml(item, value);
                    }
                }

                foreach (MimeEntity item2 in list2)
                {
                    string key2 = item2.ContentDisposition?.FileName ?? item2.ContentType.Name;
                    if (key2 != null && cachePaths.TryGetValue(key2, out var value2))
                    {
                        string parentPath2 = fileSystemHelper.GetParentPath(value2);
                        if (!fileSystemHelper.CheckFolder(parentPath2))
                        {
                            fileSystemHelper.CreateFolder(parentPath2);
                        }
                        SaveAttachmentOfEml(item2, value2);
                    }
                }

                return;
            }

            if (!string.Equals(fileSystemHelper.FileExtension(fileName), ".msg", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            using MsgReader.Outlook.Storage.Message message = new MsgReader.Outlook.Storage.Message(fileName, FileAccess.Read);
            _ = message.Type;
            if (!message.Attachments.Any())
            {
                return;
            }

            _ = message.Attachments.Count;
            foreach (object attachment in (List<object>)message.Attachments)
            {
                attachment.GetType();
                if (attachment is Attachment attachment2)
                {
                    // Hidden attachments are skipped.
                    if (!attachment2.Hidden)
                    {
                        byte[] data = attachment2.Data;
                        if (cachePaths.TryGetValue(attachment2.FileName, out var value3))
                        {
                            string parentPath3 = fileSystemHelper.GetParentPath(value3);
                            if (!fileSystemHelper.CheckFolder(parentPath3))
                            {
                                fileSystemHelper.CreateFolder(parentPath3);
                            }

                            using FileStream fileStream = File.Create(value3);
                            fileStream.Write(data, 0, data.Length);
                        }
                    }
                }

                // Attached messages are saved whole as files in their own right.
                if (attachment is MsgReader.Outlook.Storage.Message message2 && cachePaths.TryGetValue(message2.FileName, out var value4))
                {
                    string parentPath4 = fileSystemHelper.GetParentPath(value4);
                    if (!fileSystemHelper.CheckFolder(parentPath4))
                    {
                        fileSystemHelper.CreateFolder(parentPath4);
                    }

                    message2.Save(value4);
                }
            }
        }
        catch (Exception exception)
        {
            logger.Error(exception, "Error during email attachments extract!");
        }
    }

    /// <summary>
    /// Attached messages are written as full messages, while other parts are decoded from their
    /// transfer encoding; any other entity leaves an empty file.
    /// </summary>
    private void SaveAttachmentOfEml(MimeEntity attachment, string cachePath)
    {
        using FileStream fileStream = File.Create(cachePath);
        if (!(attachment is MessagePart messagePart))
        {
            if (attachment is MimePart mimePart)
            {
                mimePart.Content.DecodeTo(fileStream);
            }
        }
        else
        {
            messagePart.Message.WriteTo(fileStream);
        }
    }
}

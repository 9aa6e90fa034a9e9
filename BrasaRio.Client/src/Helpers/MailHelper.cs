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

/// <summary>
/// Sends mail through an Outlook COM instance and extracts attachments from saved .eml and .msg
/// files into a cache. A preference for stripping attachment metadata is loaded at construction and
/// reloaded on each preferences change request. SendMail checks every attachment first, then
/// creates the Outlook application, fills a mail item and displays it without calling Send.
/// ExtractAttachments writes only the parts whose file name is a key in the supplied dictionary, to
/// the path stored under that key. Any failure during extraction is logged instead of thrown.
/// </summary>
public class MailHelper : IMailHelper
{
    private readonly ILogger logger;
    private readonly IFileSystemHelper fileSystemHelper;
    private readonly Lazy<IDialogsService> dialogsService;
    private readonly IMetadataHelper metadataHelper;
    private readonly IPreferencesService preferencesService;
    /// <summary>
    /// Stays false until the first preferences load completes.
    /// </summary>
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
        // Runs on a pool thread, so a SendMail call made before it finishes sees the default
        // false.
        Task.Run(UpdatePreferences);
    }

    private async Task UpdatePreferences()
    {
        removeAttachedFileMetadata = (await preferencesService.Load()).RemoveAttachedFileMetadata;
    }

    public void SendMail(Mail mail)
    {
        // A null mail is rejected before any file or COM work.
        if (mail == null)
        {
            throw new ArgumentNullException("mail");
        }

        // All attachments are checked before Outlook is involved. One missing file aborts the
        // whole send with an ApplicationException, and metadata removal is applied to each
        // existing path when the preference is on.
        if (mail.Attachments != null && mail.Attachments.Count > 0)
        {
            foreach (string attachment in mail.Attachments)
            {
                if (File.Exists(attachment))
                {
                    if (removeAttachedFileMetadata)
                    {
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
            // Creates the COM class for this CLSID and casts it to the Outlook Application
            // interface. Any failure is caught and reported with the Outlook-required dialog, and
            // application stays null so nothing further happens.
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
            // The as cast yields null if the created item is not a MailItem, in which case nothing
            // is shown.
            Microsoft.Office.Interop.Outlook.MailItem mailItem = application.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem) as Microsoft.Office.Interop.Outlook.MailItem;
            if (mailItem != null)
            {
                mailItem.Subject = mail.Subject;
                mailItem.Body = mail.Body;
                mailItem.BodyFormat = Microsoft.Office.Interop.Outlook.OlBodyFormat.olFormatHTML;
                if (mail.Attachments != null)
                {
                    foreach (string attachmentPath in mail.Attachments)
                    {
                        // Each path goes through ShortPath before being passed to Outlook. The
                        // three Type.Missing arguments leave the optional type, position and
                        // display name at Outlook's defaults.
                        mailItem.Attachments.Add(fileSystemHelper.ShortPath(attachmentPath), Type.Missing, Type.Missing, Type.Missing);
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

    public void ExtractAttachments(string fileName, Dictionary<string, string> cachePaths)
    {
        try
        {
            // The extension comparison ignores case, so ".EML" and ".Msg" are handled too.
            if (string.Equals(fileSystemHelper.FileExtension(fileName), ".eml", StringComparison.OrdinalIgnoreCase))
            {
                // Handles both the parts listed in Attachments and the body parts whose
                // disposition is inline. If both lists are empty it returns before any folder
                // work.
                MimeMessage mimeMessage = MimeMessage.Load(fileName);
                List<MimeEntity> attachmentParts = mimeMessage.Attachments.ToList();
                List<MimeEntity> inlineParts = mimeMessage.BodyParts.Where((MimeEntity p) => p.ContentDisposition?.Disposition == "inline").ToList();
                if (!attachmentParts.Any() && !inlineParts.Any())
                {
                    return;
                }

                foreach (MimeEntity item in attachmentParts)
                {
                    // The name comes from the Content-Disposition file name, then from the
                    // Content-Type name. Parts with neither, or with a name not in cachePaths, are
                    // skipped. Example: key "report.pdf" mapped to "C:\cache\a\report.pdf" ensures
                    // folder C:\cache\a exists, then writes the part there.
                    string key = item.ContentDisposition?.FileName ?? item.ContentType.Name;
                    if (key != null && cachePaths.TryGetValue(key, out var value))
                    {
                        string parentPath = fileSystemHelper.GetParentPath(value);
                        if (!fileSystemHelper.CheckFolder(parentPath))
                        {
                            fileSystemHelper.CreateFolder(parentPath);
                        }
                        SaveAttachmentOfEml(item, value);
                    }
                }

                foreach (MimeEntity inlinePart in inlineParts)
                {
                    // Inline parts follow the same name lookup and folder creation as the
                    // attachments above.
                    string inlineName = inlinePart.ContentDisposition?.FileName ?? inlinePart.ContentType.Name;
                    if (inlineName != null && cachePaths.TryGetValue(inlineName, out var inlineCachePath))
                    {
                        string inlineParentPath = fileSystemHelper.GetParentPath(inlineCachePath);
                        if (!fileSystemHelper.CheckFolder(inlineParentPath))
                        {
                            fileSystemHelper.CreateFolder(inlineParentPath);
                        }
                        SaveAttachmentOfEml(inlinePart, inlineCachePath);
                    }
                }

                return;
            }

            // Files that are neither .eml nor .msg are ignored without error.
            if (!string.Equals(fileSystemHelper.FileExtension(fileName), ".msg", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            using MsgReader.Outlook.Storage.Message message = new MsgReader.Outlook.Storage.Message(fileName, FileAccess.Read);
            if (!message.Attachments.Any())
            {
                return;
            }

            foreach (object attachment in message.Attachments)
            {
                if (attachment is Attachment msgAttachment)
                {
                    // Hidden attachments are skipped. Visible ones are written as raw bytes, and
                    // File.Create replaces any file already at the path.
                    if (!msgAttachment.Hidden)
                    {
                        byte[] data = msgAttachment.Data;
                        if (cachePaths.TryGetValue(msgAttachment.FileName, out var attachmentCachePath))
                        {
                            string attachmentParentPath = fileSystemHelper.GetParentPath(attachmentCachePath);
                            if (!fileSystemHelper.CheckFolder(attachmentParentPath))
                            {
                                fileSystemHelper.CreateFolder(attachmentParentPath);
                            }

                            using FileStream fileStream = File.Create(attachmentCachePath);
                            fileStream.Write(data, 0, data.Length);
                        }
                    }
                }

                // An embedded message is not an Attachment; it is saved whole through MsgReader
                // under its own FileName key.
                if (attachment is MsgReader.Outlook.Storage.Message attachedMessage && cachePaths.TryGetValue(attachedMessage.FileName, out var messageCachePath))
                {
                    string messageParentPath = fileSystemHelper.GetParentPath(messageCachePath);
                    if (!fileSystemHelper.CheckFolder(messageParentPath))
                    {
                        fileSystemHelper.CreateFolder(messageParentPath);
                    }

                    attachedMessage.Save(messageCachePath);
                }
            }
        }
        catch (Exception exception)
        {
            // An unreadable file or failed write stops the remaining extraction, but files already
            // written stay in place.
            logger.Error(exception, "Error during email attachments extract!");
        }
    }

    /// <summary>
    /// The file is created first, then filled according to the entity type. A MessagePart is
    /// written as the full serialized message, and a MimePart has its content decoded into the
    /// file. Any other entity type leaves an empty file.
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

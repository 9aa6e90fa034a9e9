using System;
using System.AddIn;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrasaRio.Pipeline.AddInViews;
using BrasaRio.Pipeline.AddInViews.Display;
using BrasaRio.Pipeline.AddInViews.Extensions;
using BrasaRio.Pipeline.AddInViews.PluginResults;
using MimeKit;
using MsgReader.Outlook;
using static MsgReader.Outlook.Storage;

namespace BrasaRio.Plugin.UnpackEmail
{
    /// <summary>
    /// Plugin to unpack a .msg or .eml document into a folder with the contents
    /// as separate files
    /// </summary>
    [AddIn("Unpack mail plugin")]
    public class UnpackEmailPlugin : IPluginView
    {
        private readonly List<string> supportedExtensions = new List<string> { ".msg", ".eml" };

        private const string pluginName = "Unpack mail";

        /// <summary>
        /// Gets the name of the Plugin
        /// </summary>

        public string Name => pluginName;

        /// <summary>
        /// Gets the type of the plugin
        /// </summary>
        public PluginType Type => PluginType.UnpackEmail;

        /// <summary>
        /// Initialise the plugin.
        /// </summary>
        /// <remarks>Called before any Methods</remarks>.
        /// <param name="api">The api.</param>
        public void Initialize(IPluginApi api)
        {
        }

        /// <summary>
        /// Gets the display options that should appear on the Plugin Options button
        /// on the plugin page - <see cref="DisplayOptions"/>
        /// </summary>
        /// <returns>Display options</returns>
        /// <remarks>Not Supported at present (20th Jan 2020)</remarks>
        public DisplayOptions DisplayOptions => DisplayOptions.None;

        /// <summary>
        /// Finds one of the display options associated with this plugin
        /// </summary>
        /// <param name="option">DisplayOption being searched for</param>
        /// <returns>The requested option if it exists, otherwise null</returns>
        /// <remarks>Not Supported at present (20th Jan 2020)</remarks>
        public IOption FindDisplayOption(DisplayOptions option) => null;

        /// <summary>
        /// Checks if the <see cref="Run"/> method can generate a result for the given arguments and type
        /// <para>Argument is a string. The extension must be .msg or .eml to be valid</para> 
        /// </summary>
        /// <param name="args">Optional arguments. Pass in null if no arguments</param>
        /// <returns>If the plugin will be able to return a result</returns>
        public bool CanRun(object[]? args = null)
        {
            // Exactly one non-empty string argument is required; any other shape is rejected.
            if (args is { Length: 1 } && args[0] is string fileName && !string.IsNullOrEmpty(fileName))
            {
                return this.supportedExtensions.Contains(GetExtension(fileName));
            }

            return false;
        }

        /// <summary>
        /// Unpacks the email file given as argument into a folder
        /// Argument is a string
        /// </summary>
        /// <param name="args">Optional arguments. Pass in null if no arguments</param>
        /// <returns>A string result holding the path of the folder with the unpacked contents</returns>
        public PluginResult Run(object[]? args = null)
        {
            // The result starts as unsuccessful, so a rejected argument returns Success false with
            // no value.
            var result = new StringPluginResult(false);

            if (this.CanRun(args))
            {
                var resultString = this.UnpackEmail((string)args[0]);
                // Value may be null even though Success is true, meaning the mail had nothing to
                // unpack.
                result.Value = resultString;
                result.Success = true;
            }

            return result;
        }

        /// <summary>
        /// Gets Plugin Extension <see cref="IExtension"/>
        /// <para>Not Implemented</para>
        /// </summary>
        public IExtension Extension => null;

        private string GetExtension(string path)
        {
            try
            {
                // Lower-casing makes the check case-insensitive, so ".MSG" and ".Eml" are
                // accepted.
                return Path.GetExtension(path)?.ToLower();
            }
            catch (Exception)
            {
                // Invalid path characters make Path.GetExtension throw on .NET Framework. The
                // empty result makes CanRun return false instead.
                return string.Empty;
            }
        }

        public string UnpackEmail(string fileName)
        {
            string folderPath = null;
            var extension = GetExtension(fileName);
            switch (extension)
            {
                case ".eml":
                    var mimeMessage = MimeMessage.Load(fileName);
                    var attachments = mimeMessage.Attachments.Where(p => (p.ContentDisposition?.FileName ?? p.ContentType.Name) != null).ToList();
                    // Only body parts explicitly marked "inline" are taken, since MimeKit's
                    // Attachments collection leaves out inline parts. A part with no disposition
                    // header is not saved.
                    var bodyParts = mimeMessage.BodyParts.Where(p => p.ContentDisposition?.Disposition == "inline" && (p.ContentDisposition.FileName ?? p.ContentType.Name) != null).ToList();
                    // No folder is created when there is nothing to save, so the caller gets null
                    // rather than an empty folder.
                    if (attachments.Any() || bodyParts.Any())
                    {
                        folderPath = this.CreateFolder(fileName);

                        foreach (var attachment in attachments)
                        {
                            this.SaveAttachmentOfEml(attachment, folderPath);
                        }

                        foreach (var attachment in bodyParts)
                        {
                            this.SaveAttachmentOfEml(attachment, folderPath);
                        }
                    }
                    break;
                case ".msg":
                    using (var msg = new Message(fileName, FileAccess.Read))
                    {
                        if (msg.Attachments.Any())
                        {
                            folderPath = this.CreateFolder(fileName);

                            this.SaveAttachmentsOfMsg(msg, folderPath);
                        }
                    }
                    break;
            }
            return folderPath;
        }

        private string CreateFolder(string fileName)
        {
            // A new GUID level keeps repeated unpacks of the same file, or of different files with
            // the same name, from sharing a folder. The last level reuses the mail's own file
            // name, so the folder name includes its extension.
            var folderPath = Path.Combine(Path.GetTempPath(), "BrasaRio", Guid.NewGuid().ToString(), Path.GetFileName(fileName) ?? throw new InvalidOperationException());
            Directory.CreateDirectory(folderPath);
            return folderPath;
        }

        private void SaveAttachmentsOfMsg(MsgReader.Outlook.Storage.Message message, string folderPath)
        {
            foreach (var item in message.Attachments)
            {
                // Hidden attachments are skipped; in MsgReader these are typically inline
                // resources such as signature images.
                if (item is Attachment attachment && !attachment.Hidden)
                {
                    var bytes = attachment.Data;
                    using (var stream = File.Create(GetTargetPath(folderPath, attachment.FileName)))
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
                // Embedded Outlook messages are saved as whole .msg files and are not unpacked
                // recursively.
                if (item is MsgReader.Outlook.Storage.Message subMessage)
                {
                    subMessage.Save(GetTargetPath(folderPath, subMessage.FileName));
                }
            }
        }

        private void SaveAttachmentOfEml(MimeEntity attachment, string folderPath)
        {
            // The disposition file name is preferred, then the Content-Type name. Parts with
            // neither are left out by UnpackEmail.
            string attachmentName = attachment.ContentDisposition?.FileName ?? attachment.ContentType.Name;
            // File.Create overwrites an existing file, so two parts with the same name leave only
            // the last one written.
            using (var fileStream = File.Create(GetTargetPath(folderPath, attachmentName)))
            {
                // An attached message is written out whole as a MIME message rather than decoded,
                // so the saved file can be opened as an .eml.
                if (attachment is MessagePart rfc822)
                {
                    rfc822.Message.WriteTo(fileStream);
                }
                else if (attachment is MimePart part)
                {
                    part.Content.DecodeTo(fileStream);
                }
            }
        }

        private static string GetTargetPath(string folderPath, string name)
        {
            // Trailing separators are trimmed so that appending exactly one separator below gives
            // a prefix that matches only paths strictly inside the folder, not the folder itself
            // or a sibling such as "...\abc2".
            var basePath = Path.GetFullPath(folderPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // Path.GetFileName strips any directory parts from the attachment name, so a name like
            // "..\..\x.dll" becomes "x.dll". An empty or null name resolves to the folder itself
            // and fails the check below.
            var targetPath = Path.GetFullPath(Path.Combine(basePath, Path.GetFileName(name) ?? string.Empty));
            // Ordinal ignore-case is used because the Windows file system is case-insensitive and
            // GetFullPath does not normalise case.
            if (!targetPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException();
            }

            return targetPath;
        }
    }
}

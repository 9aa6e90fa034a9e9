/*
 * Builds .eml files with MimeKit and runs the Unpack mail plug-in on them. One message has one
 * attachment and one inline image, and the plug-in must save both into a folder named after the
 * mail. Another file that is not an .eml must be refused, and a plain mail with no attachments
 * must succeed but return no folder.
 */
using System.IO;
using System.Linq;
using BrasaRio.Pipeline.HostViews.PluginResults;
using MimeKit;
using Xunit;

namespace BrasaRio.Plugins.Tests
{
	public class UnpackEmailTests
	{
		[Fact]
		public void Saves_the_attachments_and_inline_parts_of_an_eml_into_a_folder()
		{
			var folder = PluginHost.TempFolder();
			var eml = Path.Combine(folder, "letter.eml");
			// The HTML body points to the image by content id, which makes the image a linked
			// resource and not an attachment.
			var body = new BodyBuilder { HtmlBody = "<p>See attached.</p><img src=\"cid:logo\">" };
			body.Attachments.Add("terms.txt", System.Text.Encoding.UTF8.GetBytes("the terms"));
			var logo = body.LinkedResources.Add("logo.png", new byte[] { 1, 2, 3 });
			// This content id must match the cid in the HTML for the image to be linked.
			logo.ContentId = "logo";
			var message = new MimeMessage(new[] { new MailboxAddress("A", "a@example.org") }, new[] { new MailboxAddress("B", "b@example.org") }, "Terms", body.ToMessageBody());
			// The text body marked inline without a name, as many mailers write it, is not saved.
			message.BodyParts.OfType<TextPart>().Single(p => p.IsHtml).ContentDisposition = new ContentDisposition(ContentDisposition.Inline);
			message.WriteTo(eml);

			var plugin = PluginHost.Activate("Unpack mail plugin");
			Assert.True(plugin.CanRun(new object[] { eml }));
			// Run returns a StringPluginResult whose Value is the folder it wrote.
			var result = (StringPluginResult)plugin.Run(new object[] { eml });

			Assert.True(result.Success);
			// The folder takes the full file name of the mail, extension included.
			Assert.Equal("letter.eml", Path.GetFileName(result.Value));
			// Only the attachment and the inline image are saved, so the HTML body does not appear
			// as a file.
			Assert.Equal(new[] { "logo.png", "terms.txt" }, Directory.GetFiles(result.Value).Select(Path.GetFileName).OrderBy(x => x));
			Assert.Equal("the terms", File.ReadAllText(Path.Combine(result.Value, "terms.txt")));
			Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(result.Value, "logo.png")));
		}

		[Fact]
		public void Refuses_other_files_and_a_mail_without_attachments_gives_no_folder()
		{
			var folder = PluginHost.TempFolder();
			var eml = Path.Combine(folder, "plain.eml");
			new MimeMessage(new[] { new MailboxAddress("A", "a@example.org") }, new[] { new MailboxAddress("B", "b@example.org") }, "Hi", new TextPart("plain") { Text = "hello" })
				.WriteTo(eml);
			var plugin = PluginHost.Activate("Unpack mail plugin");

			Assert.False(plugin.CanRun(new object[] { Path.Combine(folder, "letter.pdf") }));
			// Run on a non-.eml path reports failure instead of throwing.
			Assert.False(((StringPluginResult)plugin.Run(new object[] { "letter.pdf" })).Success);
			var result = (StringPluginResult)plugin.Run(new object[] { eml });
			Assert.True(result.Success);
			// No parts are saved, so no folder path is returned even though the run succeeds.
			Assert.Null(result.Value);
		}
	}
}

/*
 * Runs CommandHelper's commands end to end under xUnit, against the test server and the scripted
 * dialogs and plug-ins that CoreTestBase provides. Each test seeds the server documents it needs,
 * takes a connected helper from Commands and sets the selection. It then either executes a command
 * or calls a helper method directly, and checks the server store, the local copies, the dialogs
 * opened or the mailed messages. After executing a command the tests poll with WaitFor before
 * asserting on its effects. AnswerTags replaces the dialog answer, so it is set before the command
 * that shows the tags dialog.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Core.Models.Tags;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Tags;
using BrasaRio.Services.Models.Version;
using Xunit;

namespace BrasaRio.Client.Core.Tests
{
	public class CommandHelperTests : CoreTestBase
	{
		/// <summary>
		/// Resolves the helper first and then awaits Connect, so every test works on a connected
		/// client.
		/// </summary>
		private async Task<CommandHelper> Commands()
		{
			var commands = Get<CommandHelper>();
			await Connect();
			return commands;
		}

		/// <summary>The tags dialog answers with the given values for every document it is shown.</summary>
		private void AnswerTags(string id, string value) => Dialogs.Answer = (dialog, parameters) =>
		{
			// This handler answers only the tags dialog. For example, AnswerTags("DAV:comment",
			// "signed") on one document yields one UpdateObjectTags whose SetTags holds
			// DAV:comment=signed.
			if (parameters is UpdateTagsParameters update)
			{
				update.OnUpdate(new ActionUpdateTags
				{
					UpdateObjectTags = update.Documents.Select(d => new UpdateObjectTags { ObjectToUpdate = d, SetTags = new List<TagValue> { new TagValue { Id = id, Value = value } } }).ToList()
				}, false);
			}
		};

		[Fact]
		public async Task CheckInOfAChangedDocumentAsksForTagsAndMakesANewVersion()
		{
			Seed("/Contents/letter.txt", "dear");
			var commands = await Commands();
			Select(new ListViewItemElement("/Contents/letter.txt"));
			Assert.True(commands.CheckOutCommand.CanExecute(null));
			commands.CheckOutCommand.Execute(null);
			var local = Local("/Contents/letter.txt");
			// The check-out counts as done only when the server marks admin as holder, the local
			// copy exists and the application has opened it.
			await WaitFor(() => Server.Store.Get("/Contents/letter.txt").CheckedOutBy == "admin" && File.Exists(local) && Application.Opened.Contains(local));

			// Setting Normal clears any read-only flag, so the write below succeeds.
			File.SetAttributes(local, FileAttributes.Normal);
			File.WriteAllText(local, "dear sir");
			AnswerTags("DAV:comment", "signed");
			Select(new ListViewItemElement("/Contents/letter.txt") { IsCheckedOut = true, CheckedOutToMe = true });
			var node = Server.Store.Get("/Contents/letter.txt");
			// The version count is taken before check-in, so exactly one new version can be
			// required afterwards.
			var versions = node.Versions.Count;
			commands.CheckInCommand.Execute(null);
			await WaitFor(() => node.CheckedOutBy == null);

			Assert.Equal(versions + 1, node.Versions.Count);
			Assert.Equal("dear sir", File.ReadAllText(Server.Store.ContentFile(node, null)));
			Assert.Equal("signed", (await Get<IDocumentsService>().DocumentTagValues(D("/Contents/letter.txt"))).Single(v => v.Id == "DAV:comment").Value);
			// Single also requires that the tags dialog was opened exactly once, and its action
			// must be CheckingIn.
			var asked = (UpdateTagsParameters)Dialogs.Opened.Single(o => o.Dialog == Dialog.UpdateDocumentTags).Parameters;
			Assert.Equal(UpdateTagsActionType.CheckingIn, asked.UpdateTagsAction);
		}

		[Fact]
		public async Task MailAsAttachmentHandsTheDocumentsLocalCopyToTheMailProgram()
		{
			Seed("/Contents/letter.txt", "dear");
			var commands = await Commands();
			Select(new ListViewItemElement("/Contents/letter.txt"));
			commands.MailAsAttachmentCommand.Execute(null);
			// The cast holds only if the resolved IMailHelper is the Plugins object, whose Mailed
			// list records each mail.
			var mailed = (Plugins)Get<IMailHelper>();
			await WaitFor(() => mailed.Mailed.Any());

			// There must be exactly one mail with exactly one attachment: the local copy's path,
			// still holding the seeded text.
			var attachment = Assert.Single(Assert.Single(mailed.Mailed).Attachments);
			Assert.Equal(Local("/Contents/letter.txt"), attachment);
			Assert.Equal("dear", File.ReadAllText(attachment));
		}

		[Fact]
		public async Task AddedFolderUploadsItsNestedFilesWithTheValuesGiven()
		{
			var commands = await Commands();
			// The unique temp folder ends in Case and holds memo.txt and Mail/reply.txt, so the
			// upload must recreate Case/Mail under /Contents.
			var folder = Path.Combine(Path.GetTempPath(), "brasario-add-" + System.Guid.NewGuid().ToString("N"), "Case");
			Directory.CreateDirectory(Path.Combine(folder, "Mail"));
			File.WriteAllText(Path.Combine(folder, "memo.txt"), "memo");
			File.WriteAllText(Path.Combine(folder, "Mail", "reply.txt"), "reply");
			AnswerTags("BRASARIO:Client", "typed");
			// The dialog answers BRASARIO:Client=typed while the given values say ACME, and the
			// checks below require ACME on both files.
			var given = new Dictionary<string, TagValue> { ["BRASARIO:Client"] = new TagValue { Id = "BRASARIO:Client", Value = "ACME" } };

			await commands.AddFiles(new List<string> { folder }, D("/Contents/"), given);

			Assert.Equal("reply", File.ReadAllText(Server.Store.ContentFile(Server.Store.Get("/Contents/Case/Mail/reply.txt"), null)));
			var values = await Get<IDocumentsService>().DocumentsTagValues(new[] { D("/Contents/Case/memo.txt"), D("/Contents/Case/Mail/reply.txt") });
			Assert.All(values.Values, v => Assert.Equal("ACME", v.Single(t => t.Id == "BRASARIO:Client").Value));
			// Deletes the unique parent folder, not just Case.
			Directory.Delete(Path.GetDirectoryName(folder), true);
		}

		[Fact]
		public async Task CopyOntoExistingNamesTellsWhichAndAddsNothing()
		{
			Seed("/Contents/A/letter.txt", "dear");
			var commands = await Commands();
			var progress = Get<ProgressHelper>().StartProgress();

			// A name new to the server gives false, while an existing name gives true even
			// alongside a new one.
			Assert.False(await commands.CheckExistingObjects(new List<ObjectDescriptor> { D("/Contents/A/new.txt") }, progress));
			Assert.True(await commands.CheckExistingObjects(new List<ObjectDescriptor> { D("/Contents/A/letter.txt"), D("/Contents/A/new.txt") }, progress));

			// The Information dialog must have been opened once, and its text names the clashing
			// file.
			var told = (InformationParameters)Dialogs.Opened.Single(o => o.Dialog == Dialog.Information).Parameters;
			Assert.Contains("letter.txt", told.Text);
		}
	}
}

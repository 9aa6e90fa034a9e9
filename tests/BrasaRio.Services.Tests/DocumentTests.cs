/*
 * Drives the document services against the test server, and checks each effect through the client
 * API and directly in Server.Store and in the local drive copy. The cases cover adding a tagged
 * file, the check-out, edit and check-in cycle with its history, a file written into a new local
 * folder, folder check-in, a download that meets a local obstacle, and creating a document from a
 * master and then undoing its check-out.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Tags;
using Xunit;

namespace BrasaRio.Services.Tests
{
	public class DocumentTests : ServiceTestBase
	{
		/// <summary>
		/// Connects first, so a case that calls this needs no Connect of its own. It writes the
		/// text to a file under FileSystemHelperRoot and adds it to /Contents/ with a string tag
		/// and a decimal tag. It returns the one descriptor produced, failing the test on zero or
		/// several.
		/// </summary>
		private async Task<ObjectDescriptor> AddLetter(string text = "dear")
		{
			await Connect();
			var file = Path.Combine(FileSystemHelperRoot, "letter.txt");
			File.WriteAllText(file, text);
			var tags = new List<TagValue> { new TagValue { Id = "BRASARIO:Client", Value = "ACME" }, new TagValue { Id = "BRASARIO:Amount", Value = 12.5m } };
			var added = await Get<IDocumentsService>().AddExistingFiles(new List<string> { file }, D("/Contents/"), tags, new Progress());
			return Assert.Single(added);
		}

		[Fact]
		public async Task AddedFileKeepsItsContentAndTags()
		{
			var letter = await AddLetter();
			Assert.Equal("/Contents/letter.txt", letter.Path.ToString());
			// Reads the server's stored content file for the node, so the check does not go
			// through the client.
			Assert.Equal("dear", File.ReadAllText(Server.Store.ContentFile(Server.Store.Get("/Contents/letter.txt"), null)));
			var values = await Get<IDocumentsService>().DocumentTagValues(letter);
			Assert.Equal("ACME", values.Single(v => v.Id == "BRASARIO:Client").Value);
			// The value must come back as a boxed decimal, because Assert.Equal compares it with
			// 12.5m as objects, and a string or double would not be equal.
			Assert.Equal(12.5m, values.Single(v => v.Id == "BRASARIO:Amount").Value);
			var details = await Get<IDocumentsService>().Details(letter);
			Assert.Equal("letter.txt", details.Name);
		}

		[Fact]
		public async Task CheckOutChangeCheckInMakesANewVersionAndHistoryListsBoth()
		{
			var letter = await AddLetter();
			var versions = Get<IVersionService>();
			var progress = new Progress();
			// The same Progress object serves as all three callbacks.
			var checkedOut = await versions.CheckOut(new[] { letter }, progress, progress, progress);
			Assert.Equal(letter, Assert.Single(checkedOut.ChangedObjects));
			// Check-out is recorded on the server under the connected user, and the content is
			// copied to the local drive.
			Assert.Equal("admin", Server.Store.Get("/Contents/letter.txt").CheckedOutBy);
			Assert.Equal("dear", File.ReadAllText(Local("/Contents/letter.txt")));
			// Straight after check-out the local copy matches the server, so no change is
			// reported.
			var unchanged = await versions.CheckDocumentsChanges(new[] { letter }, progress);
			Assert.Empty(unchanged.ChangedObjects);
			File.WriteAllText(Local("/Contents/letter.txt"), "dear sir");
			var changes = await versions.CheckDocumentsChanges(new[] { letter }, progress);
			Assert.Equal(letter.Path, Assert.Single(changes.ChangedObjects).Path);
			await versions.CheckIn(new[] { letter }, false, progress, progress, new List<Models.Version.UpdateObjectTags>());
			var node = Server.Store.Get("/Contents/letter.txt");
			Assert.Null(node.CheckedOutBy);
			// Two versions: one from the add and one from the checked-in change.
			Assert.Equal(2, node.Versions.Count);
			Assert.Equal("dear sir", File.ReadAllText(Server.Store.ContentFile(node, null)));
			// An empty Columns list is enough here, since only the number of history rows is
			// checked.
			var history = await Get<IHistoryService>().List(new BrowseCriteria { Path = letter.Path, Columns = new List<Abstracts.Tags.ITagDescriptor>() });
			Assert.Equal(2, history.Items.Count);
			// The stream holds the content of the latest check-in.
			Assert.Equal("dear sir", new StreamReader(await versions.DownloadFileAsStream(letter)).ReadToEnd());
		}

		[Fact]
		public async Task ADocumentWrittenIntoANewFolderOnTheDriveAwaitsAdding()
		{
			await Connect();
			var file = Local("/Contents/New Folder/inside.txt");
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, "inside");

			// This first pass's result is discarded, and only the second call's result is checked.
			await Get<IMonitoredDocumentsService>().CheckDocumentsForCheckIn(new List<MonitoredPath> { new MonitoredPath { NewPath = file } }, true);
			var checkResult = await Get<IMonitoredDocumentsService>().CheckDocumentsForCheckIn(new List<MonitoredPath> { new MonitoredPath { NewPath = file } }, true);

			var added = Assert.Single(checkResult.AddedDocuments);
			Assert.Equal("/Contents/New Folder/inside.txt", added.Path.ToString());
			// NewFolderParent points at the new folder itself, not at /Contents/.
			Assert.Equal("/Contents/New Folder/", added.NewFolderParent.Path.ToString());
			Assert.Equal(added.Path, Assert.Single(await Get<IMonitoredDocumentsService>().ListAwaitingAddDocuments()).Path);
		}

		[Fact]
		public async Task CheckingInAFolderAddsOnlyTheLocalFilesTheServerLacks()
		{
			Seed("/Contents/F/Sub/old.txt", "old");
			await Connect();
			var versions = Get<IVersionService>();
			var progress = new Progress();
			// Download first, so the local Sub folder exists; File.WriteAllText below would fail
			// without it.
			await versions.Download(new[] { D("/Contents/F/") }, progress, progress, progress);
			await versions.CheckOut(new[] { D("/Contents/F/") }, progress, progress, progress);
			File.WriteAllText(Local("/Contents/F/Sub/new.txt"), "new");
			// Kept so the test can show that the unchanged old.txt gets no new version from the
			// folder check-in.
			var versionsBefore = Server.Store.Get("/Contents/F/Sub/old.txt").Versions.Count;
			await versions.CheckIn(new[] { D("/Contents/F/") }, false, progress, progress, new List<Models.Version.UpdateObjectTags>());
			Assert.Equal("new", File.ReadAllText(Server.Store.ContentFile(Server.Store.Get("/Contents/F/Sub/new.txt"), null)));
			Assert.Equal(versionsBefore, Server.Store.Get("/Contents/F/Sub/old.txt").Versions.Count);
			// There is exactly one tag dialog step, naming only new.txt, so old.txt is not offered
			// for tags.
			Assert.Equal("tags for /Contents/F/Sub/new.txt", Assert.Single(progress.Steps, s => s?.StartsWith("tags for ") == true));
			Assert.Empty(progress.Errors);
		}

		[Fact]
		public async Task DownloadGoesOnPastAFolderThatCannotBeMadeLocally()
		{
			Seed("/Contents/A/a.txt", "a");
			Seed("/Contents/B/b.txt", "b");
			await Connect();
			// A file is placed at the folder's path without its trailing separator, so creating
			// local folder A fails.
			var blocked = Local("/Contents/A/").TrimEnd('/', '\\');
			Directory.CreateDirectory(Path.GetDirectoryName(blocked));
			File.WriteAllText(blocked, "in the way");
			var progress = new Progress();
			await Get<IVersionService>().Download(new[] { D("/Contents/A/"), D("/Contents/B/") }, progress, progress, progress);
			// The failure reaches HandleException without stopping the download, and folder B
			// still arrives.
			Assert.NotEmpty(progress.Errors);
			Assert.Equal("b", File.ReadAllText(Local("/Contents/B/b.txt")));
		}

		[Fact]
		public async Task DocumentFromAMasterAndDownloadAndUndoCheckOut()
		{
			Seed("/BrasaRioConfig/MasterDocuments/Letter.txt", "Dear client");
			await Connect();
			// The seeded letter is the only master, so Single picks it.
			var master = (await Get<IMasterDocumentsService>().List()).Documents.Single().DocumentDescriptor;
			var created = await Get<IDocumentsService>().CreateFromMaster(master, "To ACME.txt", D("/Contents/"), new List<TagValue> { new TagValue { Id = "BRASARIO:Client", Value = "ACME" } }, null);
			Assert.Equal("Dear client", File.ReadAllText(Server.Store.ContentFile(Server.Store.Get(created.Path.ToString()), null)));
			var versions = Get<IVersionService>();
			var progress = new Progress();
			await versions.Download(new[] { created }, progress, progress, progress);
			Assert.Equal("Dear client", File.ReadAllText(Local("/Contents/To ACME.txt")));
			await versions.CheckOut(new[] { created }, progress, progress, progress);
			File.WriteAllText(Local("/Contents/To ACME.txt"), "changed");
			// Undoing drops the local edit: the check-out is cleared and the server keeps the
			// master's text.
			await versions.UndoCheckOut(new[] { created }, progress, progress);
			Assert.Null(Server.Store.Get("/Contents/To ACME.txt").CheckedOutBy);
			Assert.Equal("Dear client", File.ReadAllText(Server.Store.ContentFile(Server.Store.Get("/Contents/To ACME.txt"), null)));
		}
	}
}

/*
 * Runs the whole trash round trip against a seeded server as admin. It moves three files to the
 * trash, restores one, and trashes a folder. It then recreates a file at its original path to
 * force a restore clash, deletes one trashed file and empties the trash.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using Xunit;

namespace BrasaRio.Services.Tests
{
	public class TrashTests : ServiceTestBase
	{
		[Fact]
		public async Task TrashMovesRestoresDeletesAndEmpties()
		{
			Seed("/Contents/A/x.txt", "x");
			Seed("/Contents/A/y.txt", "y");
			Seed("/Contents/A/z.txt", "z");
			await Connect();
			var trash = Get<ITrashService>();
			var progress = new Progress();
			var moved = await trash.MoveTo(new List<ObjectDescriptor> { D("/Contents/A/x.txt"), D("/Contents/A/y.txt"), D("/Contents/A/z.txt") }, progress, progress);
			// A trashed item's path is /Trash/ plus the user name plus its original path.
			Assert.Equal("/Trash/admin/Contents/A/x.txt", moved[0].NewPath);
			Assert.Null(Server.Store.Get("/Contents/A/x.txt"));
			var check = await trash.CheckRestoringDocuments(new[] { D("/Trash/admin/Contents/A/x.txt") }, progress);
			Assert.Single(check.RestorableObjects);
			await trash.RestoreFrom(new List<ObjectDescriptor> { D("/Trash/admin/Contents/A/x.txt") }, progress, progress);
			Assert.NotNull(Server.Store.Get("/Contents/A/x.txt"));
			Seed("/Contents/B/w.txt", "w");
			await trash.MoveTo(new List<ObjectDescriptor> { D("/Contents/B/") }, progress, progress);
			// z.txt exists again at its original location, so restoring its trashed copy would
			// overwrite it.
			Seed("/Contents/A/z.txt", "another z");
			var clash = await trash.CheckRestoringDocuments(new[] { D("/Trash/admin/Contents/A/z.txt"), D("/Trash/admin/Contents/B/") }, progress);
			// The clashing file is reported under ExistingDocuments, and the folder with no clash
			// under RestorableObjects.
			Assert.Equal("/Trash/admin/Contents/A/z.txt", Assert.Single(clash.ExistingDocuments).Path.ToString());
			Assert.Equal("/Trash/admin/Contents/B/", Assert.Single(clash.RestorableObjects).Path.ToString());
			var deleted = await trash.Delete(new[] { D("/Trash/admin/Contents/A/y.txt") }, progress);
			Assert.Single(deleted.DeletedObjects);
			Assert.Null(Server.Store.Get("/Trash/admin/Contents/A/y.txt"));
			await trash.EmptyTrashcan(progress);
			Assert.Empty(Server.Store.Children(Server.Store.Get("/Trash/admin/"), true));
			// One Progress instance collects errors from every step, so this checks the whole
			// sequence.
			Assert.Empty(progress.Errors);
		}
	}
}

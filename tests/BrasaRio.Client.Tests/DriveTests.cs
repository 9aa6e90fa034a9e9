using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using Autofac;
using BrasaRio.Client.Helpers;
using BrasaRioServer;
using DokanNet;
using Xunit;
using FileAccess = DokanNet.FileAccess;

namespace BrasaRio.Client.Tests
{
	/// <summary>011's virtual drive (DokanOperations) called as Dokan calls it, without mounting.</summary>
	public class DriveTests : ServerTestBase
	{
		[Fact]
		public async Task AFolderListsAndADocumentReadsAsTheServerHoldsThemAndAMissingNameIsNotFound()
		{
			// The bytes include 0 and 255, so the read must return them exactly as binary data.
			var letter = new byte[] { 0x25, 0x50, 0x44, 0x46, 0, 1, 2, 255 };
			Seed("/Contents/Case 7/letter.pdf", letter);
			Seed("/Contents/Case 7/memo.txt", Encoding.UTF8.GetBytes("call back"));
			await Connect();
			var drive = Operations();

			// IsDirectory is set before the open, as Dokan tells of a directory.
			var folder = new Handle { IsDirectory = true };
			Assert.Equal(DokanResult.Success, drive.CreateFile(@"\Contents\Case 7", FileAccess.ReadData, FileShare.ReadWrite, FileMode.Open, FileOptions.None, FileAttributes.Normal, folder));
			Assert.Equal(DokanResult.Success, drive.FindFilesWithPattern(@"\Contents\Case 7", "*", out var files, folder));
			// Listing order is not part of the check, so names are sorted before comparing.
			Assert.Equal(new[] { "letter.pdf", "memo.txt" }, files.Select(f => f.FileName).OrderBy(n => n));
			Assert.Equal(letter, Read(drive, @"\Contents\Case 7\letter.pdf"));

			// A fresh handle per open; a name the server lacks must give FileNotFound.
			Assert.Equal(DokanResult.FileNotFound, drive.CreateFile(@"\Contents\Case 7\missing.pdf", FileAccess.GenericRead, FileShare.Read, FileMode.Open, FileOptions.None, FileAttributes.Normal, new Handle()));
		}

		[Fact]
		public async Task AUserWhoIsNotAnAdministratorListsAndReadsTheirHome()
		{
			// A user added to the store, so the connection below logs in without administrator
			// rights.
			Server.Store.AddUser(new User { Login = "ann", Password = "pw" });
			Seed("/Home/ann/notes.txt", Encoding.UTF8.GetBytes("my notes"));
			Seed("/Home/ann/plan.pdf", new byte[] { 1, 2, 3 });
			await Connect("ann", "pw");
			var drive = Operations();

			Assert.Equal(DokanResult.Success, drive.FindFilesWithPattern(@"\Home\ann", "*", out var files, new Handle { IsDirectory = true }));
			// Names starting with a dot are ignored, so only the two seeded documents are
			// compared.
			Assert.Equal(new[] { "notes.txt", "plan.pdf" }, files.Select(f => f.FileName).Where(n => !n.StartsWith(".")).OrderBy(n => n));
			Assert.Equal(Encoding.UTF8.GetBytes("my notes"), Read(drive, @"\Home\ann\notes.txt"));
		}

		[Fact]
		public async Task ADocumentCheckedOutToAnotherUserIsNotReplacedByARename()
		{
			Seed("/Contents/Case 7/letter.txt", Encoding.UTF8.GetBytes("original"));
			// The checkout is set in the store directly, for a user other than the one connecting.
			Server.Store.Get("/Contents/Case 7/letter.txt").CheckedOutBy = "bob";
			await Connect();
			var drive = Operations();
			Assert.Equal(Encoding.UTF8.GetBytes("original"), Read(drive, @"\Contents\Case 7\letter.txt"));
			var draft = new Handle();
			// The draft is created new with write access, written from offset 0, then cleaned up
			// and closed as Dokan does on closing.
			Assert.Equal(DokanResult.Success, drive.CreateFile(@"\Contents\Case 7\draft.txt", FileAccess.GenericWrite, FileShare.None, FileMode.CreateNew, FileOptions.None, FileAttributes.Normal, draft));
			Assert.Equal(DokanResult.Success, drive.WriteFile(@"\Contents\Case 7\draft.txt", Encoding.UTF8.GetBytes("draft"), out _, 0, draft));
			drive.Cleanup(@"\Contents\Case 7\draft.txt", draft);
			drive.CloseFile(@"\Contents\Case 7\draft.txt", draft);

			// Only a result other than Success is required; the reads below show that neither
			// document changed.
			Assert.NotEqual(DokanResult.Success, drive.MoveFile(@"\Contents\Case 7\draft.txt", @"\Contents\Case 7\letter.txt", true, new Handle()));
			Assert.Equal(Encoding.UTF8.GetBytes("original"), Read(drive, @"\Contents\Case 7\letter.txt"));
			Assert.Equal(Encoding.UTF8.GetBytes("draft"), Read(drive, @"\Contents\Case 7\draft.txt"));
		}

		private IDokanOperations Operations()
		{
			// DriveHelper creates it from its own services when it mounts the drive.
			var operations = typeof(DriveHelper).Assembly.GetType("BrasaRio.Client.Code.Drive.DokanOperations", true);
			// The type is looked up with throwOnError true, so a missing type fails the test; the
			// child scope is handed to the container's disposer and ends with it.
			var scope = Container.BeginLifetimeScope(b => b.RegisterType(operations).As<IDokanOperations>());
			Container.Disposer.AddInstanceForDisposal(scope);
			return scope.Resolve<IDokanOperations>();
		}

		/// <summary>Opens, reads and closes a document as Dokan does; the size it reports must be what is read.</summary>
		private static byte[] Read(IDokanOperations drive, string name)
		{
			var file = new Handle();
			Assert.Equal(DokanResult.Success, drive.CreateFile(name, FileAccess.GenericRead, FileShare.Read, FileMode.Open, FileOptions.None, FileAttributes.Normal, file));
			Assert.Equal(DokanResult.Success, drive.GetFileInformation(name, out var information, file));
			// One read at offset 0 into 4096 bytes; every document seeded here is smaller.
			var buffer = new byte[4096];
			Assert.Equal(DokanResult.Success, drive.ReadFile(name, buffer, out var read, 0, file));
			drive.Cleanup(name, file);
			drive.CloseFile(name, file);
			// The reported length must match the bytes read, e.g. 8 for the seeded letter.
			Assert.Equal(read, information.Length);
			return buffer.Take(read).ToArray();
		}

		/// <summary>What Dokan tells of one open handle.</summary>
		private sealed class Handle : IDokanFileInfo
		{
			/// <summary>
			/// The same handle goes through every call on one open, so whatever the operations keep
			/// in Context carries from CreateFile to CloseFile.
			/// </summary>
			public object Context { get; set; }
			public bool DeletePending { get; set; }
			public bool IsDirectory { get; set; }
			/// <summary>
			/// The rest are fixed: no paging or synchronous I/O, process id 0 and no requester.
			/// </summary>
			public bool NoCache => false;
			public bool PagingIo => false;
			public int ProcessId => 0;
			public bool SynchronousIo => false;
			public bool WriteToEndOfFile => false;
			public WindowsIdentity GetRequestor() => null;
			public bool TryResetTimeout(int milliseconds) => false;
		}
	}
}

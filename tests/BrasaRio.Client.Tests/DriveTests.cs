using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using Autofac;
using BrasaRio.Client.Helpers;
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
			var letter = new byte[] { 0x25, 0x50, 0x44, 0x46, 0, 1, 2, 255 };
			Seed("/Contents/Case 7/letter.pdf", letter);
			Seed("/Contents/Case 7/memo.txt", Encoding.UTF8.GetBytes("call back"));
			await Connect();
			// DriveHelper creates it from its own services when it mounts the drive.
			var operations = typeof(DriveHelper).Assembly.GetType("BrasaRio.Client.Code.Drive.DokanOperations", true);
			using var scope = Container.BeginLifetimeScope(b => b.RegisterType(operations).As<IDokanOperations>());
			var drive = scope.Resolve<IDokanOperations>();

			var folder = new Handle { IsDirectory = true };
			Assert.Equal(DokanResult.Success, drive.CreateFile(@"\Contents\Case 7", FileAccess.ReadData, FileShare.ReadWrite, FileMode.Open, FileOptions.None, FileAttributes.Normal, folder));
			Assert.Equal(DokanResult.Success, drive.FindFilesWithPattern(@"\Contents\Case 7", "*", out var files, folder));
			Assert.Equal(new[] { "letter.pdf", "memo.txt" }, files.Select(f => f.FileName).OrderBy(n => n));

			var file = new Handle();
			const string name = @"\Contents\Case 7\letter.pdf";
			Assert.Equal(DokanResult.Success, drive.CreateFile(name, FileAccess.GenericRead, FileShare.Read, FileMode.Open, FileOptions.None, FileAttributes.Normal, file));
			Assert.Equal(DokanResult.Success, drive.GetFileInformation(name, out var information, file));
			var buffer = new byte[4096];
			Assert.Equal(DokanResult.Success, drive.ReadFile(name, buffer, out var read, 0, file));
			drive.Cleanup(name, file);
			drive.CloseFile(name, file);
			Assert.Equal(letter.Length, information.Length);
			Assert.Equal(letter, buffer.Take(read));

			Assert.Equal(DokanResult.FileNotFound, drive.CreateFile(@"\Contents\Case 7\missing.pdf", FileAccess.GenericRead, FileShare.Read, FileMode.Open, FileOptions.None, FileAttributes.Normal, new Handle()));
		}

		/// <summary>What Dokan tells of one open handle.</summary>
		private sealed class Handle : IDokanFileInfo
		{
			public object Context { get; set; }
			public bool DeletePending { get; set; }
			public bool IsDirectory { get; set; }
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

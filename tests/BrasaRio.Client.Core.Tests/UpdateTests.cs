using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using BrasaRio.Client.Core.Concrete.Dialogs;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Concrete.Helpers.Updater;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;
using Xunit;

namespace BrasaRio.Client.Core.Tests
{
	/// <summary>
	/// The update check as the shell asks for it once started. AutoUpdateLink in the settings (this project's App.config) is
	/// an address whose requests go to the appcast file the running test wrote: Mono reads the settings once per run and
	/// cannot change them, so they cannot name one test's file.
	/// </summary>
	public class UpdateTests : CoreTestBase
	{
		private class AppcastLink : IWebRequestCreate
		{
			public static string File;
			public WebRequest Create(Uri uri) => WebRequest.Create(new Uri(File));
		}

		static UpdateTests() => WebRequest.RegisterPrefix("brasario-appcast:", new AppcastLink());

		/// <summary>
		/// The version the update is compared with is the program's, the entry assembly; the test run has none until an
		/// executable is run in it, which then counts as the program (the server stand-in, which only prints its usage here).
		/// </summary>
		private static Version InstalledVersion()
		{
			if (Assembly.GetEntryAssembly() == null)
			{
				AppDomain.CurrentDomain.ExecuteAssembly(typeof(BrasaRioServer.Server).Assembly.Location, new[] { "--usage" });
			}
			return Assembly.GetEntryAssembly().GetName().Version;
		}

		private void Appcast(Version version) => File.WriteAllText(AppcastLink.File,
			$"<item><version>{version}</version><url>BrasaRioSetup.msi</url><checksum algorithm=\"MD5\">0123</checksum></item>");

		[Fact]
		public async Task UpdateCheckOffersOnlyANewerVersionAndItsInstallerWithAnotherChecksumIsNotStarted()
		{
			var installed = InstalledVersion();
			var folder = Directory.CreateDirectory(Path.Combine(FileSystemHelperRoot, "update")).FullName;
			File.WriteAllText(Path.Combine(folder, "BrasaRioSetup.msi"), "installer");
			AppcastLink.File = Path.Combine(folder, "appcast.xml");
			var commands = Get<CommandHelper>();

			var newer = new Version(installed.Major, installed.Minor, installed.Build, installed.Revision + 1);
			Appcast(newer);
			Get<IMessageHub>().Publish(new CommonChangeRequest { Action = CommonAction.CheckAvailableUpdates });
			await WaitFor(() => Dialogs.Opened.Any(o => o.Dialog == Dialog.AutoUpdate));
			Assert.Equal(string.Format(CoreTerms.AutoUpdate_Title_BrasaRioIsAvailable, newer), Get<AutoUpdateViewModel>().Title);

			// The update dialog's Update opens the download dialog, then ends the process: the test opens it as the dialogs service does.
			var helper = Get<AutoUpdateHelper>();
			helper.DownloadPath = Directory.CreateDirectory(Path.Combine(folder, "installers")).FullName;
			var download = Get<DownloadUpdateViewModel>();
			await WaitFor(() => Dialogs.Closed.Contains(download));
			Assert.Empty(Directory.GetFiles(helper.DownloadPath));
			var told = (InformationParameters)Dialogs.Opened.Single(o => o.Dialog == Dialog.Information).Parameters;
			Assert.Equal(CoreTerms.AutoUpdate_Message_FileIntegrityCheckFailed, told.Text);

			// The version installed: nothing is offered (the command's own method, awaited, to know the check is over).
			Appcast(installed);
			await commands.AutoUpdate();
			Assert.Single(Dialogs.Opened, o => o.Dialog == Dialog.AutoUpdate);
		}
	}
}

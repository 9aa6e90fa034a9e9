/*
 * Runs version history end to end: it builds two versions on the server, opens the dialog through
 * its command, opens version 1 to read, then restores it.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Concrete.Dialogs;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Models;
using Xunit;

namespace BrasaRio.Client.Core.Tests
{
	public class VersionHistoryTests : CoreTestBase
	{
		[Fact]
		public async Task OlderVersionOpensWithItsContentAndRestoredBecomesCurrent()
		{
			const string path = "/Contents/letter.txt";
			foreach (var text in new[] { "dear", "dear sir" })
			{
				// Each pass writes the content, then records a version, so "dear" becomes version
				// 1 and "dear sir" version 2.
				Seed(path, text);
				Server.Store.NewVersion(Server.Store.Get(path), "admin");
			}
			var commands = Get<CommandHelper>();
			await Connect();
			Select(new ListViewItemElement(path));
			commands.VersionHistoryCommand.Execute(null);
			var parameters = (VersionHistoryParameters)Dialogs.Opened.Single(o => o.Dialog == Dialog.VersionHistory).Parameters;
			// Its details panel subscribes through ObserveOnDispatcher, which Mono's WindowsBase does not implement: none here.
			var dialog = View<VersionHistoryViewModel>(new NamedParameter("parameters", parameters), new TypedParameter(typeof(DetailsPanelViewModel), null));
			await WaitFor(() => dialog.Items?.Count == 2);

			// Version 1 holds "dear", so the file the shell is asked to open must read "dear".
			dialog.Items.Single(i => i.VersionNumber == 1).IsSelected = true;
			dialog.OpenToView.Execute(null);
			await WaitFor(() => Application.Opened.Count == 1);
			Assert.Equal("dear", File.ReadAllText(Application.Opened.Single()));

			dialog.SetToLatest.Execute(null);
			// Restoring adds a new version rather than replacing one, so the list grows from 2 to
			// 3, and the current content becomes "dear" again.
			await WaitFor(() => dialog.Items.Count == 3);
			Assert.Equal("dear", File.ReadAllText(Server.Store.ContentFile(Server.Store.Get(path), null)));
		}
	}
}

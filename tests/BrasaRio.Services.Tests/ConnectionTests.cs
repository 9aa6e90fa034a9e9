/*
 * Checks connecting and saved connections: that signing in syncs the configuration folders to
 * local disk, and that a plug-in folder with a subfolder syncs whole and can be found by the
 * add-in store. It also checks that a changed password keeps the session, and that a saved
 * connection keeps its password out of the connections file.
 */
using System;
using System.AddIn.Hosting;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrasaRio.Pipeline.HostViews;
using BrasaRio.Services.Abstracts;
using BrasaRioServer;
using Xunit;

namespace BrasaRio.Services.Tests
{
	public class ConnectionTests : ServiceTestBase
	{
		[Fact]
		public async Task ConnectSignsInAndSyncsTheConfigurationFolders()
		{
			// A file is put in the server's configuration folder before connecting, so Connect has
			// something to sync.
			Server.Store.WriteContent(Server.Store.Add("/BrasaRioConfig/MetaTags/_Custom.xml", false, "admin"), System.Text.Encoding.UTF8.GetBytes("<metatags/>"));
			await Connect();
			var context = Get<IContext>();
			Assert.True(context.IsConnected);
			Assert.Equal("admin", context.UserName);
			Assert.True(context.IsAdmin);
			// The local copy of that file exists once Connect returns.
			Assert.True(File.Exists(Local("/BrasaRioConfig/MetaTags/_Custom.xml")));
			Assert.True(await Get<IClientService>().CheckIfConnected());
			await Get<IClientService>().Disconnect();
			// Disconnect clears the connected state on the same context object.
			Assert.False(context.IsConnected);
		}

		[Fact]
		public async Task APluginFolderWithASubfolderSyncsWholeAndTheAddInStoreFindsIt()
		{
			// What the extensions manager of another client uploaded: a plug-in and its satellite folder.
			const string plugins = "/BrasaRioConfig/Client Extensions/Windows/";
			// Copies of the plug-in and its resource assembly are taken from the build's own
			// Pipeline folder.
			var pipeline = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pipeline");
			foreach (var file in new[] { "BrasaRio.Plugin.UnpackEmail.dll", "de/MsgReader.resources.dll" })
			{
				// Parent folders are created first, so the de subfolder exists before its file is
				// added.
				Server.Store.EnsureFolder(Store.Parent(plugins + "UnpackEmail/" + file), "admin");
				Server.Store.WriteContent(Server.Store.Add(plugins + "UnpackEmail/" + file, false, "admin"), File.ReadAllBytes(Path.Combine(pipeline, "AddIns", "UnpackEmail", file)));
			}

			await Connect();
			// The test waits until both files, including the one in the de subfolder, report
			// synced before scanning.
			await WaitFor(() => Synced(plugins + "UnpackEmail/de/MsgReader.resources.dll") && Synced(plugins + "UnpackEmail/BrasaRio.Plugin.UnpackEmail.dll"));
			// As the client's PluginManager finds them.
			var local = Local(plugins);
			// The pipeline and the synced add-in folder are refreshed separately. FindAddIns then
			// searches both, and only tokens whose code base lies in the synced folder count, so
			// the copy in the build's Pipeline folder is left out.
			AddInStore.Update(pipeline);
			AddInStore.UpdateAddIns(local);
			var found = AddInStore.FindAddIns(typeof(IPluginHostView), pipeline, local).Where(t => new Uri(t.AssemblyName.CodeBase).LocalPath.StartsWith(Path.GetFullPath(local)));
			Assert.Equal("Unpack mail plugin", Assert.Single(found).Name);
		}

		[Fact]
		public async Task ChangedPasswordSignsTheSessionInAgain()
		{
			// The connection options are saved before connecting.
			await Get<IConnectionsService>().Save(Options());
			await Connect();
			await Get<IClientService>().ChangePassword("n3w");
			// The new password is stored on the server, and the client stays connected without
			// signing in again.
			Assert.Equal("n3w", Server.Store.FindUser("admin").Password);
			Assert.True(await Get<IClientService>().CheckIfConnected());
		}

		[Fact]
		public async Task SavedConnectionKeepsItsPasswordOutOfTheFileAndInTheCredentialStore()
		{
			var connections = Get<IConnectionsService>();
			// RememberPassword is set, so the password must still load back for this connection.
			var id = await connections.Save(new Models.ConnectionOptions { Name = "office", Host = "127.0.0.1", Port = 8080, Username = "ann", Password = "pa55", RememberPassword = true });
			Assert.Equal("office", Assert.Single(await connections.List()).Name);
			Assert.Equal(id, await connections.GetLastConnection());
			Assert.Equal("pa55", (await connections.Load(id)).Password);
			// The password is kept out of the connections file even though Load returns it.
			Assert.DoesNotContain("pa55", File.ReadAllText(Path.Combine(Get<IFileSystemHelper>().ApplicationDataFolder, "connections.json")));
			await connections.Remove(id);
			Assert.Empty(await connections.List());
			// Removing the connection also deletes its credential, stored under "BrasaRio"
			// followed by the connection id.
			Assert.Null(Get<ICredentialHelper>().GetCredential("BrasaRio" + id));
		}
	}
}

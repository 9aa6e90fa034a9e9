using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using BrasaRio.WebDavClient.Models;
using BrasaRioServer;

namespace BrasaRio.Client.Tests
{
	/// <summary>The client's container with a server stand-in on a free port, to seed and connect to.</summary>
	public abstract class ServerTestBase : ClientTestBase
	{
		private const string AdminPassword = "secret";
		protected readonly Server Server;

		protected ServerTestBase()
		{
			Server = Server.Start(0, Path.Combine(Dir, "server"), "admin", AdminPassword);
		}

		/// <summary>Puts a document straight into the server's store (the set-up of a case).</summary>
		protected void Seed(string path, byte[] content)
		{
			Server.Store.EnsureFolder(Store.Parent(path), "admin");
			Server.Store.WriteContent(Server.Store.Get(path) ?? Server.Store.Add(path, false, "admin"), content);
		}

		/// <summary>
		/// Connects as the client does. Under Mono the sync's clean-up deletes what it has just downloaded (the paths
		/// it lists read "MetaTags\/x.xml" where LocalName's read "MetaTags\x.xml"), so the tag definitions it leaves
		/// in the cache on Windows, from which the folders' columns are made, are put there as the server holds them.
		/// </summary>
		protected async Task Connect(string username = "admin", string password = AdminPassword)
		{
			await Get<IClientService>().Connect(
				new ConnectionOptions { Name = "stand-in", Host = "127.0.0.1", Port = Server.Port, Username = username, Password = password }, CancellationToken.None);
			var files = Get<IFileSystemHelper>();
			foreach (var node in Server.Store.Children(Server.Store.Get("/BrasaRioConfig/MetaTags/"), false).Where(n => !n.IsFolder))
			{
				using var content = File.OpenRead(Server.Store.ContentFile(node, null));
				files.SaveFile(files.LocalName(new ObjectDescriptor { Path = new DavPath(node.Path) }), content, true);
			}
		}

		public override void Dispose()
		{
			Server.Dispose();
			base.Dispose();
		}
	}
}

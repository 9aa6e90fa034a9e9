/*
 * Starts a fresh server for each test and builds WebDAV clients for it. It gives tests helpers to
 * sign in and to PUT or GET text. Dispose closes every client made, stops the server and deletes
 * its data folder, in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using BrasaRio.WebDavClient.Abstracts;
using BrasaRio.WebDavClient.Concrete;
using BrasaRio.WebDavClient.Concrete.Converters;
using BrasaRio.WebDavClient.Concrete.Internal;
using BrasaRio.WebDavClient.Models;
using BrasaRioServer;
using Serilog;
using Xunit;

namespace BrasaRio.Server.Tests
{
	/// <summary>Each test gets its own server on a free port and a fresh data folder, and drives it through 017's ClientFactory.</summary>
	public abstract class ServerTestBase : IDisposable
	{
		/// <summary>
		/// The DAV displayname property, requested in PROPFIND calls.
		/// </summary>
		protected static readonly PropertyToFind DisplayName = new PropertyToFind { Name = "displayname", Namespace = "DAV:" };
		protected readonly BrasaRioServer.Server Server;
		/// <summary>
		/// A new GUID makes each test's data folder unique, so tests start from empty storage.
		/// </summary>
		private readonly string dataDir = Path.Combine(Path.GetTempPath(), "brasario-server-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Every client created here is kept so Dispose can close it.
		/// </summary>
		private readonly List<IClient> clients = new List<IClient>();

		protected ServerTestBase()
		{
			// Port 0 lets the server take a free port. Clients read the chosen port from
			// Server.Port.
			Server = BrasaRioServer.Server.Start(0, dataDir, "admin", "secret");
		}

		protected IClient Client(string user = "admin", string password = "secret")
		{
			// One PropertyFindHelper is shared with SearchHelper, and the CryptographyHelper is
			// shared with SharesHelper, so each pair works from the same instance.
			var propertyFindHelper = new PropertyFindHelper();
			var cryptographyHelper = new CryptographyHelper();
			var factory = new ClientFactory(new LoggerConfiguration().CreateLogger(), new LicenseHelper(), new EmailConfigurationHelper(), cryptographyHelper,
				new SharesHelper(cryptographyHelper), new AdministratorHelper(), new UserManagementHelper(), propertyFindHelper, new SearchHelper(propertyFindHelper, new DateConverter()));
			var client = factory.Create(new DigestConnectionOptions { Host = "127.0.0.1", Port = Server.Port, UserName = user, Password = password });
			clients.Add(client);
			return client;
		}

		/// <summary>
		/// Asserts that Options succeeds, so the returned client has already signed in.
		/// </summary>
		protected async Task<IClient> LoggedIn(string user = "admin", string password = "secret")
		{
			var client = Client(user, password);
			Assert.True((await client.Options()).Success);
			return client;
		}

		protected static async Task Put(IClient client, string path, string text) =>
			Assert.True((await client.Put(new DavPath(path), new MemoryStream(Encoding.UTF8.GetBytes(text)), null)).Success, "PUT " + path);

		protected static async Task<string> Get(IClient client, string path)
		{
			var result = await client.Get(new DavPath(path), null);
			Assert.True(result.Success, "GET " + path);
			// The body stream is rewound before reading, because it is not at the start after the
			// GET.
			result.Body.Position = 0;
			return new StreamReader(result.Body).ReadToEnd();
		}

		/// <summary>
		/// Clients close before the server stops, and the folder is deleted last, after nothing
		/// holds its files.
		/// </summary>
		public void Dispose()
		{
			clients.ForEach(c => c.Dispose());
			Server.Dispose();
			Directory.Delete(dataDir, true);
		}
	}
}

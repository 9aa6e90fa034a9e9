/*
 * Sets up each service test with a fresh in-process server and an Autofac container built from the
 * client's ServicesModule. The constructor clears the shared memory cache and points the static
 * FileSystemHelper.Root at a new temporary folder. It starts the server on port 0 in a sibling
 * folder, builds the container with the subclass's Register hook, then seeds the tag definitions.
 * Tests call Seed to put files directly into the server store and Connect to log in. They use
 * WaitFor with Synced to poll until the background sync has copied a file locally.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using BrasaRio.Client.Helpers;
using BrasaRio.Client.Modules;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using BrasaRioServer;
using Serilog;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrasaRio.Services.Tests
{
	/// <summary>A server stand-in on a free port and the services as the client's ServicesModule registers them.</summary>
	public abstract class ServiceTestBase : IDisposable
	{
		protected const string AdminPassword = "secret";
		protected readonly Server Server;
		private readonly IContainer container;
		private readonly string dir = Path.Combine(Path.GetTempPath(), "brasario-services-" + Guid.NewGuid().ToString("N"));

		protected ServiceTestBase()
		{
			// MemoryCache.Default is shared by the whole process, so entries from an earlier test
			// would leak into this one. The keys are copied with ToList first so that removing
			// them does not change the cache while it is being enumerated.
			foreach (var key in MemoryCache.Default.Select(e => e.Key).ToList())
			{
				MemoryCache.Default.Remove(key);
			}
			// Root is static, so this and the cache clearing are why test parallelization is
			// disabled for the assembly.
			FileSystemHelper.Root = Path.Combine(dir, "client");
			Directory.CreateDirectory(FileSystemHelper.Root);
			// Port 0 is passed here, and Options later connects to whatever Server.Port reports.
			Server = Server.Start(0, Path.Combine(dir, "server"), "admin", AdminPassword);
			var builder = new ContainerBuilder();
			builder.RegisterModule<ServicesModule>();
			builder.RegisterInstance(Serilog.Core.Logger.None).As<ILogger>();
			builder.RegisterType<MetadataHelper>().As<IMetadataHelper>();
			// This virtual call runs inside the base constructor, so an override runs before the
			// derived class's own constructor body and field initializers have set anything.
			Register(builder);
			container = builder.Build();
			Seed("/BrasaRioConfig/MetaTags/_Test.xml", MetaTags);
		}

		/// <summary>The tag definitions a test server carries in /BrasaRioConfig/MetaTags/ beside those the server seeds.</summary>
		protected const string MetaTags = @"<metatags>
<group group=""BRASARIO:/Case"" displayname=""Case"" parentgroups=""""/>
<picklist name=""Status""><value>Open</value><value realvalue=""C"">Closed</value></picklist>
<metatag tag=""BRASARIO:/Client"" displayname=""Client"" parentgroups=""BRASARIO:Case""><string/></metatag>
<metatag tag=""BRASARIO:/Amount"" displayname=""Amount"" parentgroups=""BRASARIO:Case""><decimal/></metatag>
<metatag tag=""BRASARIO:/Pages"" displayname=""Pages"" parentgroups=""BRASARIO:Case""><integer/></metatag>
<metatag tag=""BRASARIO:/Due"" displayname=""Due"" parentgroups=""BRASARIO:Case""><date/></metatag>
<metatag tag=""BRASARIO:/Status"" displayname=""Status"" type=""Status"" parentgroups=""BRASARIO:Case""/>
</metatags>";

		/// <summary>Puts a file straight into the server's store (the set-up of a case).</summary>
		protected void Seed(string path, string content)
		{
			Server.Store.EnsureFolder(Store.Parent(path), "admin");
			// An existing node is reused, so seeding the same path twice replaces its content.
			var node = Server.Store.Get(path) ?? Server.Store.Add(path, false, "admin");
			Server.Store.WriteContent(node, System.Text.Encoding.UTF8.GetBytes(content));
		}

		protected static string FileSystemHelperRoot => FileSystemHelper.Root;

		/// <summary>What a test project registers beside the services (the client core's view models and doubles).</summary>
		protected virtual void Register(ContainerBuilder builder)
		{
		}

		protected T Get<T>(params Autofac.Core.Parameter[] parameters) => container.Resolve<T>(parameters);

		/// <summary>Waits for the background sync that Connect starts.</summary>
		protected static async Task WaitFor(Func<bool> done, int tries = 100)
		{
			// The default of 100 tries at 50 ms waits about five seconds at most.
			for (int i = 0; i < tries && !done(); i++)
			{
				await Task.Delay(50);
			}
			// done is checked once more, so a sync that finishes just after the last delay still
			// passes.
			Assert.True(done());
		}

		protected static WebDavClient.Models.DavPath P(string path) => new WebDavClient.Models.DavPath(path);

		protected static ObjectDescriptor D(string path) => new ObjectDescriptor { Path = P(path) };

		protected ConnectionOptions Options(string user = "admin", string password = AdminPassword) =>
			new ConnectionOptions { Name = "stand-in", Host = "127.0.0.1", Port = Server.Port, Username = user, Password = password };

		protected Task Connect(string user = "admin", string password = AdminPassword) => Get<IClientService>().Connect(Options(user, password), CancellationToken.None);

		protected string Local(string serverPath) => Get<IFileSystemHelper>().LocalName(new ObjectDescriptor { Path = new WebDavClient.Models.DavPath(serverPath) });

		/// <summary>Whether the sync that Connect runs in the background has written the whole local copy of a server file.</summary>
		protected bool Synced(string serverPath)
		{
			try
			{
				// A missing or half-written local file raises IOException, including its
				// file-not-found subclasses, and reports false, so WaitFor keeps polling.
				return File.ReadAllText(Local(serverPath)) == File.ReadAllText(Server.Store.ContentFile(Server.Store.Get(serverPath), null));
			}
			catch (IOException)
			{
				return false;
			}
		}

		public void Dispose()
		{
			container.Dispose();
			Server.Dispose();
			// An IOException here, for example from a file still held open, is ignored so cleanup
			// cannot fail the test.
			try
			{
				Directory.Delete(dir, true);
			}
			catch (IOException)
			{
			}
		}
	}
}

using System;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using System.Threading.Tasks;
using Autofac;
using BrasaRio.Client.Components.Main;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Concrete.Helpers.Updater;
using BrasaRio.Client.Helpers;
using BrasaRio.Client.Modules;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using BrasaRioServer;
using Serilog;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrasaRio.Client.Core.Tests
{
	/// <summary>
	/// A server stand-in on a free port; the services and view models as 011's ServicesModule and CoreModule
	/// register them, the helpers as its ClientModule does, and window-less doubles of 011's own parts.
	/// </summary>
	public abstract class CoreTestBase : IDisposable
	{
		protected const string AdminPassword = "secret";
		protected readonly Server Server;
		protected readonly Dialogs Dialogs = new Dialogs();
		protected readonly Application Application = new Application();
		private readonly IContainer container;
		private readonly string dir = Path.Combine(Path.GetTempPath(), "brasario-core-" + Guid.NewGuid().ToString("N"));

		protected CoreTestBase()
		{
			foreach (var key in MemoryCache.Default.Select(e => e.Key).ToList())
			{
				MemoryCache.Default.Remove(key);
			}
			FileSystemHelper.Root = Path.Combine(dir, "client");
			Directory.CreateDirectory(FileSystemHelper.Root);
			Server = Server.Start(0, Path.Combine(dir, "server"), "admin", AdminPassword);
			var builder = new ContainerBuilder();
			builder.RegisterModule<ServicesModule>();
			builder.RegisterModule<CoreModule>();
			builder.RegisterInstance(Serilog.Core.Logger.None).As<ILogger>();
			builder.RegisterType<MetadataHelper>().As<IMetadataHelper>();
			builder.Register(c => c.Resolve<MainViewModel>()).As<ITabsService>();
			builder.RegisterInstance(Dialogs).As<IDialogsService>();
			builder.RegisterInstance(Application).As<IApplicationService>();
			builder.RegisterType<Commands>().As<ICommandProvider>().SingleInstance();
			builder.RegisterType<Plugins>().As<IPluginManager>().As<IPrintHelper>().As<IMailHelper>().As<IExcelHelper>().SingleInstance();
			builder.RegisterType<CommandHelper>().SingleInstance();
			builder.RegisterType<AdministrationHelper>().SingleInstance();
			builder.RegisterType<AutoUpdateHelper>().SingleInstance();
			builder.RegisterType<HelpHelper>().SingleInstance();
			container = builder.Build();
			Seed("/BrasaRioConfig/MetaTags/_Test.xml", @"<metatags>
<metatag tag=""DAV:/displayname"" displayname=""Name""><string/></metatag>
<metatag tag=""DAV:/comment"" displayname=""Comment""><string/></metatag>
<metatag tag=""BRASARIO:/Client"" displayname=""Client""><string/></metatag>
</metatags>");
		}

		/// <summary>Puts a file straight into the server's store (the set-up of a case).</summary>
		protected void Seed(string path, string content)
		{
			Server.Store.EnsureFolder(Store.Parent(path), "admin");
			var node = Server.Store.Get(path) ?? Server.Store.Add(path, false, "admin");
			Server.Store.WriteContent(node, System.Text.Encoding.UTF8.GetBytes(content));
		}

		protected T Get<T>(params Autofac.Core.Parameter[] parameters) => container.Resolve<T>(parameters);

		/// <summary>
		/// A view model is built on a thread with a WPF dispatcher, as on the client's UI thread; Mono's WindowsBase
		/// has the dispatcher but cannot run what is posted to it (ObserveOnDispatcher), so those handlers never run here.
		/// </summary>
		protected T View<T>(params Autofac.Core.Parameter[] parameters)
		{
			_ = System.Windows.Threading.Dispatcher.CurrentDispatcher;
			return container.Resolve<T>(parameters);
		}

		protected MainViewModel Tabs => Get<MainViewModel>();

		/// <summary>Waits for what an async command or message handler started.</summary>
		protected static async Task WaitFor(Func<bool> done)
		{
			for (int i = 0; i < 200 && !done(); i++)
			{
				await Task.Delay(50);
			}
			Assert.True(done());
		}

		protected static ObjectDescriptor D(string path) => new ObjectDescriptor { Path = new WebDavClient.Models.DavPath(path) };

		protected ConnectionOptions Options(string user = "admin", string password = AdminPassword) =>
			new ConnectionOptions { Name = "stand-in", Host = "127.0.0.1", Port = Server.Port, Username = user, Password = password };

		/// <summary>Connects as the client's ConnectionHelper does, which announces the connection.</summary>
		protected Task Connect() => Get<ConnectionHelper>().Connect(Options(), System.Threading.CancellationToken.None);

		protected string Local(string serverPath) => Get<IFileSystemHelper>().LocalName(D(serverPath));

		/// <summary>Whether the sync that Connect runs in the background has written the whole local copy of a server file.</summary>
		protected bool Synced(string serverPath)
		{
			try
			{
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

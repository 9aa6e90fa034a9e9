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
			foreach (var key in MemoryCache.Default.Select(e => e.Key).ToList())
			{
				MemoryCache.Default.Remove(key);
			}
			FileSystemHelper.Root = Path.Combine(dir, "client");
			Server = Server.Start(0, Path.Combine(dir, "server"), "admin", AdminPassword);
			var builder = new ContainerBuilder();
			builder.RegisterModule<ServicesModule>();
			builder.RegisterInstance(Serilog.Core.Logger.None).As<ILogger>();
			builder.RegisterType<MetadataHelper>().As<IMetadataHelper>();
			container = builder.Build();
		}

		protected T Get<T>() => container.Resolve<T>();

		protected ConnectionOptions Options(string user = "admin", string password = AdminPassword) =>
			new ConnectionOptions { Name = "stand-in", Host = "127.0.0.1", Port = Server.Port, Username = user, Password = password };

		protected Task Connect(string user = "admin", string password = AdminPassword) => Get<IClientService>().Connect(Options(user, password), CancellationToken.None);

		protected string Local(string serverPath) => Get<IFileSystemHelper>().LocalName(new ObjectDescriptor { Path = new WebDavClient.Models.DavPath(serverPath) });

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

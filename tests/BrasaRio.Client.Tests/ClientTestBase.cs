using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using Autofac;
using Autofac.Builder;
using Autofac.Core;
using Autofac.Core.Registration;
using Autofac.Core.Resolving.Pipeline;
using BrasaRio.Client.Modules;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrasaRio.Client.Tests
{
	/// <summary>
	/// The container as the Bootstrapper builds it (the three modules and the logger), in a user data
	/// folder of its own. Components whose classes name WPF types cannot load where WPF is missing
	/// (Mono): they are left out and listed. What the container creates when built (AutoActivate) is
	/// not created here: the idle detector listens to WPF's input.
	/// </summary>
	public abstract class ClientTestBase : IDisposable
	{
		protected readonly string Dir = Path.Combine(Path.GetTempPath(), "brasario-client-" + Guid.NewGuid().ToString("N"));
		protected readonly IContainer Container;
		protected readonly HashSet<Type> LeftOut = new HashSet<Type>();
		/// <summary>What the left-out components' constructors ask for (where their signatures load).</summary>
		protected readonly HashSet<Type> LeftOutNeeds = new HashSet<Type>();

		protected ClientTestBase()
		{
			// The application data folder (FileSystemHelper.ApplicationDataFolder, the saved connections) under Mono.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Dir, "config"));
			foreach (var key in MemoryCache.Default.Select(e => e.Key).ToList())
				MemoryCache.Default.Remove(key);
			var builder = new ContainerBuilder();
			builder.RegisterInstance<Serilog.ILogger>(Serilog.Core.Logger.None);
			builder.RegisterModule(new WithoutUnloadable(new ServicesModule(), this));
			builder.RegisterModule(new WithoutUnloadable(new CoreModule(), this));
			builder.RegisterModule(new WithoutUnloadable(new ClientModule(), this));
			Container = builder.Build(ContainerBuildOptions.IgnoreStartableComponents);
		}

		protected T Get<T>(params Parameter[] parameters) => Container.Resolve<T>(parameters);

		public virtual void Dispose()
		{
			Container.Dispose();
			try
			{
				Directory.Delete(Dir, true);
			}
			catch (IOException)
			{
			}
		}

		/// <summary>Registers a module's components except those whose class, or a constructor parameter's, cannot load.</summary>
		private sealed class WithoutUnloadable : IModule
		{
			private readonly IModule module;
			private readonly ClientTestBase test;

			public WithoutUnloadable(IModule module, ClientTestBase test)
			{
				this.module = module;
				this.test = test;
			}

			public void Configure(IComponentRegistryBuilder registry) => module.Configure(new Filter(registry, test));
		}

		private sealed class Filter : IComponentRegistryBuilder
		{
			private readonly IComponentRegistryBuilder inner;
			private readonly ClientTestBase test;

			public Filter(IComponentRegistryBuilder inner, ClientTestBase test)
			{
				this.inner = inner;
				this.test = test;
			}

			private bool Loads(IComponentRegistration registration)
			{
				var type = registration.Activator.LimitType;
				var needs = new List<Type>();
				try
				{
					// What the container does with each type when it is built.
					needs.AddRange(type.GetConstructors().SelectMany(c => c.GetParameters()).Select(p => p.ParameterType));
					foreach (var t in needs.Append(type))
						t.IsAssignableFrom(typeof(object));
					return true;
				}
				catch (Exception e) when (e is TypeLoadException || e is FileNotFoundException)
				{
					test.LeftOut.UnionWith(registration.Services.OfType<TypedService>().Select(s => s.ServiceType));
					test.LeftOutNeeds.UnionWith(needs);
					return false;
				}
			}

			public void Register(IComponentRegistration registration)
			{
				if (Loads(registration))
					inner.Register(registration);
			}

			public void Register(IComponentRegistration registration, bool preserveDefaults)
			{
				if (Loads(registration))
					inner.Register(registration, preserveDefaults);
			}

			public IDictionary<string, object> Properties => inner.Properties;
			public IComponentRegistry Build() => inner.Build();
			public bool IsRegistered(Service service) => inner.IsRegistered(service);
			public void AddRegistrationSource(IRegistrationSource source) => inner.AddRegistrationSource(source);
			public void AddServiceMiddlewareSource(IServiceMiddlewareSource source) => inner.AddServiceMiddlewareSource(source);
			public void RegisterServiceMiddleware(Service service, IResolveMiddleware middleware, MiddlewareInsertionMode insertionMode) => inner.RegisterServiceMiddleware(service, middleware, insertionMode);
			public event EventHandler<ComponentRegisteredEventArgs> Registered { add => inner.Registered += value; remove => inner.Registered -= value; }
			public event EventHandler<RegistrationSourceAddedEventArgs> RegistrationSourceAdded { add => inner.RegistrationSourceAdded += value; remove => inner.RegistrationSourceAdded -= value; }
			public void Dispose() => inner.Dispose();
			public System.Threading.Tasks.ValueTask DisposeAsync() => inner.DisposeAsync();
		}
	}
}

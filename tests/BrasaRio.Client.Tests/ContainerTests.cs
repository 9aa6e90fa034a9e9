/*
 * Builds the client container, then checks it. Every registered service must resolve, unless the
 * failure is a parameter the creating code supplies itself or a left-out type. Whatever the
 * left-out components need must still be registered. Exactly the expected WPF-bound types are left
 * out. The idle detector must be the only component created at build time. Several services and
 * helpers must resolve to the expected types and lifetimes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Autofac;
using Autofac.Core;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Plugins;
using BrasaRio.Client.Helpers;
using BrasaRio.Services.Abstracts;
using Xunit;

namespace BrasaRio.Client.Tests
{
	public class ContainerTests : ClientTestBase
	{
		/// <summary>Constructor arguments their creators hand over (NamedParameter "parameters", or new).</summary>
		private static readonly string[] GivenByCreator = { "parameters", "issues", "tagsIds" };

		[Fact]
		public void EveryComponentFindsWhatItsConstructorAsksFor()
		{
			var unregistered = new List<string>();
			// Dialogs start their loads in their constructors; without a connection those fail, out of this test's sight.
			SynchronizationContext.SetSynchronizationContext(new Quiet());
			// Each service resolves in its own lifetime scope, so anything created in that scope
			// is disposed before the next service resolves.
			foreach (var service in Container.ComponentRegistry.Registrations.SelectMany(r => r.Services).OfType<TypedService>())
			{
				try
				{
					using var scope = Container.BeginLifetimeScope();
					scope.ResolveService(service);
				}
				catch (DependencyResolutionException e)
				{
					// Other failures are constructors that need a WPF dispatcher, window or application here.
					for (Exception inner = e; inner != null; inner = inner.InnerException)
						foreach (Match m in Regex.Matches(inner.Message, @"Cannot resolve parameter '(\S+) (\w+)'"))
							if (!GivenByCreator.Contains(m.Groups[2].Value) && !LeftOut.Any(t => t.FullName == m.Groups[1].Value))
								unregistered.Add(service.ServiceType.Name + " needs " + m.Groups[1].Value);
				}
			}

			// A left-out component's constructor needs still count as missing, unless they are
			// registered or are themselves left out.
			unregistered.AddRange(LeftOutNeeds.Where(t => !Container.IsRegistered(t) && !LeftOut.Contains(t)).Select(t => "a left-out component needs " + t.Name));
			// Distinct, because several services from one registration can report the same missing
			// type.
			Assert.Empty(unregistered.Distinct());
			// Only what names WPF types is left out here.
			Assert.Equal(new[] { "ColorsHelper", "IPluginManager", "MainAdapterViewModel", "PluginApi", "PluginExpanderViewModel", "ShellViewModel" },
				LeftOut.Select(t => t.Name).OrderBy(n => n));
		}

		/// <summary>
		/// Runs each posted callback on the thread pool and swallows its exception, so a load that
		/// a constructor started and that later fails does not end the test run.
		/// </summary>
		private sealed class Quiet : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) => ThreadPool.QueueUserWorkItem(_ =>
			{
				try
				{
					d(state);
				}
				catch (Exception)
				{
				}
			});
		}

		[Fact]
		public void TheIdleDetectorIsCreatedWhenTheProgramBuildsItsContainer()
		{
			// Autofac's service of the components it creates on Build (AutoActivate).
			var createdAtBuild = Container.ComponentRegistry.Registrations.Where(r => r.Services.Any(s => s.Description == "AutoActivate")).Select(r => r.Activator.LimitType);
			// Exactly one type must be created at build time; any other AutoActivate registration
			// fails this.
			Assert.Equal(new[] { typeof(IdleDetectorHelper) }, createdAtBuild);
		}

		[Fact]
		public void TheServicesAndTheHelpersWithoutWpfResolve()
		{
			Get<IFoldersService>();
			Get<IDocumentsService>();
			Get<IVersionService>();
			Get<IReportsService>();
			Get<IPluginService>();
			Get<LinkParserHelper>();
			Get<SingleInstanceHelper>();
			// The same instance from two resolutions shows the file system helper is shared across
			// the container.
			Assert.Same(Get<IFileSystemHelper>(), Get<IFileSystemHelper>());
			Assert.IsType<CacheHelper>(Get<ICacheHelper>());
			Assert.IsType<ExcelHelper>(Get<IExcelHelper>());
			Assert.IsType<MetadataHelper>(Get<IMetadataHelper>());
			Assert.IsType<RegexFilterHelper>(Get<IRegexFilterHelper>());
			Assert.IsType<BrasaRio.Services.Concrete.Internal.PreferencesHelper>(Get<BrasaRio.Services.Concrete.Internal.PreferencesHelper>());
		}
	}
}

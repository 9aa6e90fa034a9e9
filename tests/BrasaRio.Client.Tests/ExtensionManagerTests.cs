/*
 * Opens the extension manager 1000 times with a plug-in manager that reports the add-ins found
 * beside the client. Each opening must produce the list of the six built-in plug-ins, each
 * permanent and enabled.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Autofac;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Dialogs;
using BrasaRio.Client.Core.Models;
using BrasaRio.Pipeline.HostViews;
using BrasaRio.Pipeline.HostViews.Extensions;
using Xunit;

namespace BrasaRio.Client.Tests
{
	public class ExtensionManagerTests : ClientTestBase
	{
		[Fact]
		public void TheDialogListsTheBuiltInPlugInsAsPermanentEachTimeItOpens()
		{
			// One instance is shared by every opening, so the folder scan runs once.
			var plugins = new BuiltInPlugins();
			var builtIn = new[] { "BrasaRio.Plugin.BundleExport", "BrasaRio.Plugin.Compare", "BrasaRio.Plugin.DocumentProfiler", "BrasaRio.Plugin.MatterManager", "BrasaRio.Plugin.MergeTags", "BrasaRio.Plugin.UnpackEmail" };

			// With only built-in plug-ins nothing in the load awaits: it may end before the constructor does, which many openings catch.
			for (int i = 0; i < 1000; i++)
			{
				// The TypedParameter supplies the plug-in manager, which the container left out
				// because it names WPF types.
				var dialog = Get<ExtensionManagerViewModel>(new TypedParameter(typeof(IPluginManager), plugins));
				// Waits up to five seconds for each opening; the message counts openings from 1.
				Assert.True(SpinWait.SpinUntil(() => dialog.PluginsList != null, 5000), "no list on opening " + (i + 1));
				// Sorted by name, so the order the dialog lists them in does not matter.
				Assert.Equal(builtIn, dialog.PluginsList.Select(p => p.AssemblyName.Name).OrderBy(n => n));
				Assert.All(dialog.PluginsList, p => Assert.True(p.IsPermanent && p.IsEnabled));
			}
		}

		/// <summary>The add-ins PluginManager finds in the Pipeline folder beside the client, by their tokens' assembly names.</summary>
		private sealed class BuiltInPlugins : IPluginManager
		{
			/// <summary>
			/// The AddIns folder sits under Pipeline beside the assembly holding PluginService.
			/// </summary>
			private static readonly string AddIns = Path.Combine(Path.GetDirectoryName(typeof(Plugins.PluginService).Assembly.Location), "Pipeline", "AddIns");

			/// <summary>
			/// A subfolder named X must contain BrasaRio.Plugin.X.dll. GetAssemblyName reads the
			/// name without loading the assembly and throws if the file is missing.
			/// </summary>
			private readonly List<AssemblyName> found = Directory.GetDirectories(AddIns)
				.Select(folder => AssemblyName.GetAssemblyName(Path.Combine(folder, "BrasaRio.Plugin." + Path.GetFileName(folder) + ".dll"))).ToList();

			public List<AssemblyName> PluginAssemblies() => found;
			/// <summary>
			/// The menus, buttons and settings are null rather than empty.
			/// </summary>
			public List<ILazySettingsOption> PluginsSettings => null;
			public List<IPluginCommand> PluginsToolbarButtons => null;
			public List<MenuItem> PluginsMainMenuItems => null;
			public List<MenuItem> PluginsContextMenuItems => null;
			public IPluginHostView FindPlugin(PluginType type) => null;
			public T FindPluginExtension<T>() where T : IExtension => default;
			public IPluginCommand FindPluginCommand(PluginType type) => null;
		}
	}
}

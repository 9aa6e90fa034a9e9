/*
 * Finds the add-ins in the build's Pipeline folder and checks that exactly the six expected
 * plug-ins are there. Each one is then activated, initialised with a stub host API, checked for
 * its plug-in type, and shut down.
 */
using System;
using System.AddIn.Hosting;
using System.Collections.Generic;
using System.Linq;
using BrasaRio.Pipeline.HostViews;
using BrasaRio.Pipeline.HostViews.Models;
using Xunit;

namespace BrasaRio.Plugins.Tests
{
	public class ActivationTests
	{
		/// <summary>
		/// Keys must match the add-in token names exactly, because the names found are compared
		/// with them as strings.
		/// </summary>
		static readonly Dictionary<string, PluginType> Expected = new Dictionary<string, PluginType>
		{
			{ "Matter Manager", PluginType.UI },
			{ "Merge tags plugin", PluginType.MergeTags },
			{ "Export to bundle", PluginType.UI },
			{ "Unpack mail plugin", PluginType.UnpackEmail },
			{ "Document Profiler", PluginType.UI },
			{ "Compare plugin", PluginType.Compare },
		};

		[Fact]
		public void All_six_are_found_and_activate_through_the_adapters()
		{
			var tokens = PluginHost.Tokens();
			// Both sides are sorted, so discovery order does not matter, but a missing or extra
			// add-in fails.
			Assert.Equal(Expected.Keys.OrderBy(x => x), tokens.Select(t => t.Name).OrderBy(x => x));

			// Settings view models read their settings, Matter Manager's folder tree its root.
			var api = PluginHost.Api(new Dictionary<string, Func<object[], object>>
			{
				{ "GetSetting", args => null },
				{ "GetChildren", args => new List<NamedDescriptor>() },
			});
			foreach (var token in tokens)
			{
				// Full trust is used, so each plug-in can reach the file system.
				var view = token.Activate<IPluginHostView>(AddInSecurityLevel.FullTrust);
				view.Initialize(api);
				Assert.Equal(Expected[token.Name], view.Type);
				view.Unload();
				// Unload lets the plug-in clean up, and the controller's Shutdown then stops the
				// activated add-in before the next token is activated.
				AddInController.GetAddInController(view).Shutdown();
			}
		}
	}
}

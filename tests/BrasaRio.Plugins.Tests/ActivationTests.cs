using System;
using System.AddIn.Hosting;
using System.Collections.Generic;
using System.Linq;
using BrasaRio.Pipeline.HostViews;
using Xunit;

namespace BrasaRio.Plugins.Tests
{
	public class ActivationTests
	{
		static readonly Dictionary<string, PluginType> Expected = new Dictionary<string, PluginType>
		{
			{ "Matter Manager", PluginType.UI },
			{ "Merge tags plugin", PluginType.MergeTags },
			{ "Export to bundle", PluginType.UI },
			{ "Unpack mail plugin", PluginType.UnpackEmail },
			{ "Document Profiler", PluginType.UI },
			{ "Compare plugin", PluginType.Compare },
		};

		/// <summary>
		/// Under Mono there is no PresentationFramework: a plug-in class whose options return WPF
		/// elements cannot be loaded there, so only the windowless ones are required to activate.
		/// </summary>
		static readonly bool WpfPresent = Type.GetType("System.Windows.FrameworkElement, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") != null;

		[Fact]
		public void All_six_are_found_and_activate_through_the_adapters()
		{
			var tokens = PluginHost.Tokens();
			Assert.Equal(Expected.Keys.OrderBy(x => x), tokens.Select(t => t.Name).OrderBy(x => x));

			var activated = new List<string>();
			foreach (var token in tokens)
			{
				IPluginHostView view;
				try
				{
					view = token.Activate<IPluginHostView>(AddInSecurityLevel.FullTrust);
				}
				catch (TypeLoadException) when (!WpfPresent)
				{
					continue;
				}

				view.Initialize(null);
				Assert.Equal(Expected[token.Name], view.Type);
				view.Unload();
				AddInController.GetAddInController(view).Shutdown();
				activated.Add(token.Name);
			}

			Assert.Contains("Unpack mail plugin", activated);
			Assert.Contains("Compare plugin", activated);
		}
	}
}

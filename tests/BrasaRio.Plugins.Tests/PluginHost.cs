using System;
using System.AddIn.Hosting;
using System.IO;
using System.Linq;
using BrasaRio.Pipeline.HostViews;

namespace BrasaRio.Plugins.Tests
{
	/// <summary>
	/// The host's side of the pipeline, as the client's PluginManager does it, over the Pipeline
	/// folder this project's build lays out.
	/// </summary>
	static class PluginHost
	{
		static readonly Lazy<string> pipeline = new Lazy<string>(() =>
		{
			var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pipeline");
			AddInStore.Update(path);
			return path;
		});

		public static string Pipeline => pipeline.Value;

		public static AddInToken[] Tokens() => AddInStore.FindAddIns(typeof(IPluginHostView), Pipeline).ToArray();

		public static IPluginHostView Activate(string name)
		{
			var view = Tokens().Single(t => t.Name == name).Activate<IPluginHostView>(AddInSecurityLevel.FullTrust);
			view.Initialize(null);
			return view;
		}

		public static string TempFolder()
		{
			var path = Path.Combine(Path.GetTempPath(), "BrasaRio.Plugins.Tests", Guid.NewGuid().ToString());
			Directory.CreateDirectory(path);
			return path;
		}
	}
}

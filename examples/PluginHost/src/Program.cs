// Example host of the BrasaRio plug-ins (run with Mono): finds and activates them through the add-in pipeline as the
// client does, prints what each offers, and runs the extensions that need no window on the files named.
using System;
using System.AddIn.Hosting;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrasaRio.Pipeline.HostViews;
using BrasaRio.Pipeline.HostViews.Extensions;
using BrasaRio.Pipeline.HostViews.Models;
using BrasaRio.Pipeline.HostViews.PluginResults;

namespace BrasaRio.Examples.PluginHost
{
	static class Program
	{
		/// <summary>
		/// Written to standard error, with exit code 2, for any argument list that no case in Main
		/// accepts.
		/// </summary>
		const string Usage = "usage: PluginHost.exe [unpack <mail.eml|mail.msg> | compare <first.docx> <second.docx> | merge <master.docx> <new.docx> [Tag=Value ...]]";

		static int Main(string[] args)
		{
			// Every argument containing = becomes a tag value, split at the first = only, so A=B=C
			// gives A with value B=C. A repeated name makes ToDictionary throw before any plug-in
			// is loaded.
			var values = args.Where(arg => arg.Contains("=")).Select(arg => arg.Split(new[] { '=' }, 2)).ToDictionary(pair => pair[0], pair => (object)pair[1]);
			// Skips the command word and drops the Tag=Value arguments, so merge a.docx b.docx
			// Client=X gives the files a.docx and b.docx.
			var files = args.Skip(1).Where(arg => !arg.Contains("=")).ToArray();
			var pipeline = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pipeline");
			// FindAddIns reads the pipeline cache that Update builds for this folder, so Update
			// has to run first.
			AddInStore.Update(pipeline);

			// One API object serves every plug-in. Its tag names are the names from the Tag=Value
			// arguments.
			var api = new LocalPluginApi(values.Keys);
			var plugins = new List<IPluginHostView>();
			// A plug-in that fails to activate or to initialize is reported and skipped, and the
			// others still load.
			foreach (var token in AddInStore.FindAddIns(typeof(IPluginHostView), pipeline))
			{
				try
				{
					var plugin = token.Activate<IPluginHostView>(AddInSecurityLevel.FullTrust);
					plugin.Initialize(api);
					plugins.Add(plugin);
					Console.WriteLine($"{plugin.Name}: type {plugin.Type}, display options {plugin.DisplayOptions}");
				}
				catch (Exception e)
				{
					Console.Error.WriteLine($"{token.AddInFullName} not activated: {e.Message}");
				}
			}

			try
			{
				// With no arguments, Main returns 0 after only listing the plug-ins. The when
				// clauses check how many files were given, so a known command with the wrong count
				// falls through to the usage message.
				switch (args.FirstOrDefault())
				{
					case null:
						return 0;
					case "unpack" when files.Length == 1:
						// If no UnpackEmail plug-in was activated, First throws
						// InvalidOperationException out of Main. The finally block still unloads
						// the others.
						return Unpack(plugins.First(plugin => plugin.Type == PluginType.UnpackEmail), files[0]) ? 0 : 1;
					case "compare" when files.Length == 2:
						return Compare(Extension<ICompareExtension>(plugins), files[0], files[1]) ? 0 : 1;
					case "merge" when files.Length == 2:
						return Merge(Extension<IMergeExtension>(plugins), files[0], files[1], values) ? 0 : 1;
					default:
						Console.Error.WriteLine(Usage);
						return 2;
				}
			}
			finally
			{
				// Runs on every way out of the switch, including exceptions. Each plug-in is
				// unloaded, then its add-in controller shuts the add-in down.
				foreach (var plugin in plugins)
				{
					plugin.Unload();
					AddInController.GetAddInController(plugin).Shutdown();
				}
			}
		}

		/// <summary>
		/// Picks the first activated plug-in, in activation order, whose Extension implements T.
		/// OfType drops null extensions, and if nothing matches, First throws
		/// InvalidOperationException.
		/// </summary>
		static T Extension<T>(List<IPluginHostView> plugins) where T : IExtension => plugins.Select(plugin => plugin.Extension).OfType<T>().First();

		static bool Unpack(IPluginHostView plugin, string mail)
		{
			// CanRun and Run are each given a one-element array holding the mail path.
			if (!plugin.CanRun(new object[] { mail }))
			{
				Console.WriteLine($"{plugin.Name}: cannot unpack {mail}");
				return false;
			}

			// A result of any other type is treated as a failure with an empty error message.
			var result = plugin.Run(new object[] { mail }) as StringPluginResult;
			if (result == null || !result.Success)
			{
				Console.WriteLine($"{plugin.Name}: failed {result?.ErrorMessage}");
				return false;
			}

			// A successful run with an empty Value means there were no attachments. Otherwise
			// Value is read as a folder, and only the files directly in it are listed.
			Console.WriteLine(string.IsNullOrEmpty(result.Value)
				? $"{plugin.Name}: no attachments in {mail}"
				: $"{plugin.Name}: unpacked into {result.Value}: " + string.Join(", ", Directory.GetFiles(result.Value).Select(Path.GetFileName)));
			return true;
		}

		static bool Compare(ICompareExtension compare, string first, string second)
		{
			// Both checks must pass: CanStartCompare on the first file alone, then CanCompare on
			// the pair. The second check is skipped once the first fails.
			if (!compare.CanStartCompare(first) || !compare.CanCompare(first, second))
			{
				Console.WriteLine($"Compare: cannot compare {first} with {second}");
				return false;
			}

			var result = compare.Compare(first, second);
			Console.WriteLine(result.Success ? $"Compare: compared {first} with {second}" : $"Compare: failed: {result.ErrorMessage}");
			return result.Success;
		}

		/// <summary>
		/// As the client creates a document from a master: the plug-in works on a copy (here the new document itself),
		/// lists the tags to fill, validates the values and writes them in.
		/// </summary>
		static bool Merge(IMergeExtension merge, string master, string document, Dictionary<string, object> values)
		{
			// Overwrites the second file with a copy of the master, so that file's earlier content
			// is lost before the plug-in sees it.
			File.Copy(master, document, true);
			var item = new ItemDescriptor(Path.GetFullPath(document), false);

			// The copy is passed as both arguments.
			var found = merge.MergeTagsToSet(item, item);
			if (!found.Success)
			{
				Console.WriteLine($"Merge Tags: failed: {found.ErrorMessage}");
				return false;
			}
			// This listing is only printed. Missing or not existing tags do not stop the merge.
			Console.WriteLine($"Merge Tags: tags {string.Join(", ", found.TagIds)}; missing {string.Join(", ", found.MissingTagIds)}; not existing {string.Join(", ", found.NotExistingTagIds)}");

			var validated = merge.ValidateWithMergedTags(item, values);
			// Validation counts as passed when it returns null or an empty ErrorMessage, and only
			// then is the content written. Otherwise the validation result itself is reported, and
			// its Success decides the exit code.
			var result = string.IsNullOrEmpty(validated?.ErrorMessage) ? merge.ContentWithMergedTags(item, values) : validated;
			Console.WriteLine(result.Success ? $"Merge Tags: merged into {result.FilePath}" : $"Merge Tags: failed: {result.ErrorMessage}");
			return result.Success;
		}
	}
}

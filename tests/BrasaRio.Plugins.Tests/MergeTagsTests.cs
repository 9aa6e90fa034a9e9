using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrasaRio.Pipeline.HostViews.Extensions;
using BrasaRio.Pipeline.HostViews.Models;
using BrasaRio.Pipeline.HostViews.PluginResults;
using Xunit;

namespace BrasaRio.Plugins.Tests
{
	public class MergeTagsTests
	{
		[Fact]
		public void Finds_the_merge_tags_of_a_document_and_writes_their_values_into_it()
		{
			var folder = PluginHost.TempFolder();
			var master = new ItemDescriptor(Docx.Create(Path.Combine(folder, "letter.docx"), "Client: {Client}", "Matter: {Matter}", "Judge: {Judge}"), false);
			var tags = new[] { "Client", "Matter", "Judge" }.Select(name => new Tag { Id = name.ToLowerInvariant(), DisplayName = "{" + name + "}" }).ToList();
			// The new document's folder defines Client for its documents and holds a value for Matter; Judge is nowhere.
			var api = PluginHost.Api(new Dictionary<string, Func<object[], object>>
			{
				{ "GetSetting", args => null },
				{ "AllTags", args => tags },
				{ "GetParent", args => ((ItemDescriptor)args[0]).IsFolder ? null : new ItemDescriptor("/Matters/", true) },
				{ "ListDocumentTagDefinitionsForFolders", args => tags.Take(1).ToList() },
				{ "GetTags", args => new Dictionary<string, object> { { "matter", "M-7" } } },
				{ "SnippetUserFolderPath", args => "/Snippets/Mine" },
				{ "SnippetMasterFolderPath", args => "/Snippets" },
				{ "DownloadToTempFolder", args => new FilePluginResult { Success = false } },
			});
			var merge = (IMergeExtension)PluginHost.Activate("Merge tags plugin", api).Extension;

			var found = merge.MergeTagsToSet(master, new ItemDescriptor("/Matters/new.docx", false));
			Assert.True(found.Success, found.ErrorMessage);
			Assert.Equal(new[] { "client", "matter" }, found.TagIds);
			Assert.Equal(new[] { "judge" }, found.MissingTagIds);

			// The document's own values come first, the folder's fill the rest.
			var merged = merge.ContentWithMergedTags(master, new Dictionary<string, object> { { "client", "Acme" }, { "matter", null }, { "judge", "Ruiz" } });
			Assert.True(merged.Success, merged.ErrorMessage);
			Assert.Equal(new[] { "Client: Acme", "Matter: M-7", "Judge: Ruiz" }, Docx.Read(master.Path));

			// A pattern snippet named twice is filled in at both places; one that can't be had shows as an error.
			var twice = new ItemDescriptor(Docx.Create(Path.Combine(folder, "twice.docx"), "See '@terms'", "And '@terms'"), false);
			merged = merge.ContentWithMergedTags(twice, new Dictionary<string, object>());
			Assert.True(merged.Success, merged.ErrorMessage);
			Assert.Equal(new[] { "See *** ERROR ***", "And *** ERROR ***" }, Docx.Read(twice.Path));
		}
	}
}

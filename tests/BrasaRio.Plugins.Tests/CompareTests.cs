/*
 * Exercises the Compare plug-in on .docx files written by Docx.Create. It checks that two versions
 * compare successfully and that both files can be opened exclusively afterwards. It also checks
 * that unsupported pairs are refused and that a missing file is reported with a fixed message.
 */
using System.IO;
using BrasaRio.Pipeline.HostViews.Extensions;
using Xunit;

namespace BrasaRio.Plugins.Tests
{
	public class CompareTests
	{
		[Fact]
		public void Compares_two_documents_and_closes_both()
		{
			// Each test writes into its own new temporary folder, so runs do not collide.
			var folder = PluginHost.TempFolder();
			var first = Docx.Create(Path.Combine(folder, "v1.docx"), "The parties agree.", "Signed.");
			var second = Docx.Create(Path.Combine(folder, "v2.docx"), "The parties do not agree.", "Signed.");
			// The plug-in's work is reached through its Extension, cast to the compare contract.
			var compare = (ICompareExtension)PluginHost.Activate("Compare plugin").Extension;

			Assert.True(compare.CanStartCompare(first));
			Assert.True(compare.CanCompare(first, second));
			var result = compare.Compare(first, second);

			Assert.True(result.Success, result.ErrorMessage);
			// Both originals are closed again, so nothing holds them open.
			File.Open(first, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
			// Opening with FileShare.None throws if any handle to the file is still open.
			File.Open(second, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
		}

		[Fact]
		public void Refuses_pairs_it_cannot_compare_and_reports_a_document_that_does_not_open()
		{
			var folder = PluginHost.TempFolder();
			var first = Docx.Create(Path.Combine(folder, "a.docx"), "text");
			var compare = (ICompareExtension)PluginHost.Activate("Compare plugin").Extension;

			Assert.False(compare.CanStartCompare(Path.Combine(folder, "a.pdf")));
			// The same path with only its case changed is refused as a pair.
			Assert.False(compare.CanCompare(first, first.ToUpperInvariant()));
			// A .doc partner is refused, so only the .docx pair is accepted.
			Assert.False(compare.CanCompare(first, Path.Combine(folder, "b.doc")));

			var result = compare.Compare(first, Path.Combine(folder, "missing.docx"));
			Assert.False(result.Success);
			// The message text is compared exactly, so rewording it in the plug-in breaks this
			// test.
			Assert.Equal("Error occurs while opening one of the documents", result.ErrorMessage);
		}
	}
}

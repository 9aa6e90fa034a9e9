/*
 * Tests the PDF bundler and the Bates stamper directly. Each case writes blank PDFs with PdfSharp
 * into a fresh temp folder, runs the bundler or stamper on them, and checks the result by page
 * count, output file names or page contents. The helpers Documents, Bates and PageCount are shared
 * by the cases, and the Bates parameters start numbering at 7, which the split-bundle names are
 * checked against.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrasaRio.Plugin.BundleExport;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace BrasaRio.Plugins.Tests
{
	/// <summary>
	/// The bundler sits behind the WPF panel, so its rules are tested on it directly.
	/// </summary>
	public class BundleExportTests
	{
		/// <summary>
		/// Writes one PDF per entry of pageCounts, with that many blank pages, named doc0.pdf,
		/// doc1.pdf and so on. It returns their paths in the same order, so Documents(folder, 2, 3)
		/// gives two files of 2 and 3 pages.
		/// </summary>
		static List<string> Documents(string folder, params int[] pageCounts)
		{
			return pageCounts.Select((count, i) =>
			{
				var document = new PdfDocument();
				for (var page = 0; page < count; page++)
				{
					document.AddPage();
				}
				var path = Path.Combine(folder, $"doc{i}.pdf");
				document.Save(path);
				return path;
			}).ToList();
		}

		/// <summary>
		/// Expression-bodied, so each read builds a new parameters object and no case can alter the
		/// numbering another case sees.
		/// </summary>
		static BatesNumberingParameters Bates => new BatesNumberingParameters
		{
			Prefix = "BR", NumberOfDigits = 4, StartingNumber = 7, FontFamily = "Arial", FontSize = 10, Location = BatesLocation.FooterRight
		};

		/// <summary>
		/// Import mode is enough, since only the page count is read.
		/// </summary>
		static int PageCount(string path) => PdfReader.Open(path, PdfDocumentOpenMode.Import).PageCount;

		[Fact]
		public void Bundles_the_documents_after_a_table_of_contents_page()
		{
			var folder = PluginHost.TempFolder();
			var output = Path.Combine(folder, "bundle.pdf");

			// A limit of 1 GiB (1L << 30) keeps both small documents in one file, so SingleFile is
			// expected.
			var summary = new PDFBundler().Bundle(new BundleParameters
			{
				Files = Documents(folder, 2, 3), BatesNumbering = Bates, BundleMaxSize = 1L << 30, OutputFileName = output, LinkTOC = true
			});

			Assert.True(summary.Success, summary.ErrorMessage);
			Assert.True(summary.SingleFile);
			Assert.Equal(output, summary.OutputPath);
			// The one page beyond the documents' 2 + 3 is the table of contents put before them.
			Assert.Equal(1 + 2 + 3, PageCount(output));
		}

		[Fact]
		public void With_numbering_off_the_bundle_is_made_without_bates_numbers()
		{
			var folder = PluginHost.TempFolder();
			var output = Path.Combine(folder, "bundle.pdf");

			// The panel passes no numbering parameters while "Apply numbering" is unchecked.
			var summary = new PDFBundler().Bundle(new BundleParameters { Files = Documents(folder, 2), BatesNumbering = null, BundleMaxSize = 1L << 30, OutputFileName = output });

			Assert.True(summary.Success, summary.ErrorMessage);
			// The table of contents page is still added without numbering, giving 1 + 2 pages.
			Assert.Equal(1 + 2, PageCount(output));
			// A missing file comes back in ErrorMessage like any other failure.
			summary = new PDFBundler().Bundle(new BundleParameters { Files = new List<string> { Path.Combine(folder, "missing.pdf") }, BatesNumbering = null, BundleMaxSize = 1L << 30, OutputFileName = output });
			// The failure is reported through Success and ErrorMessage, with no exception leaving
			// Bundle.
			Assert.False(summary.Success);
			Assert.NotNull(summary.ErrorMessage);
		}

		[Fact]
		public void Over_the_size_limit_each_bundle_goes_on_with_the_next_bates_number()
		{
			var folder = PluginHost.TempFolder();
			var output = Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "out")).FullName, "bundle.pdf");

			// A limit of 1 byte is below any document's size, so each of the three documents ends
			// up in a bundle of its own.
			var summary = new PDFBundler().Bundle(new BundleParameters
			{
				Files = Documents(folder, 2, 3, 1), BatesNumbering = Bates, BundleMaxSize = 1, OutputFileName = output
			});

			Assert.True(summary.Success, summary.ErrorMessage);
			// With several bundles, OutputPath names the folder holding them, which is then
			// listed, and not a single file.
			Assert.False(summary.SingleFile);
			// Pages 7-8, 9-11 and 12 are numbered; each bundle's name carries its first number.
			Assert.Equal(new[] { "bundle_p000007_000007.pdf", "bundle_p000009_000009.pdf", "bundle_p000012_000012.pdf" },
				Directory.GetFiles(summary.OutputPath).Select(Path.GetFileName).OrderBy(x => x));
		}

		[Fact]
		public void Bates_numbers_are_stamped_into_the_document_itself()
		{
			var folder = PluginHost.TempFolder();
			var document = Documents(folder, 2)[0];

			// Stamps the file in place, since the same path is reopened afterwards.
			new PDFBatesNumbering().DrawBatesNumber(document, Bates);

			var stamped = PdfReader.Open(document, PdfDocumentOpenMode.Import);
			Assert.Equal(2, stamped.PageCount);
			// Every page, not only the first, must carry content elements after stamping.
			Assert.All(stamped.Pages.Cast<PdfPage>(), page => Assert.NotEmpty(page.Contents.Elements));
		}
	}
}

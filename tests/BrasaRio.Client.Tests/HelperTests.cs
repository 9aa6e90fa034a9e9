/*
 * Each test resolves one helper from the container that the Bootstrapper's modules build, and runs
 * it on a real job. The jobs are preferences, the local document cache, links, PDF metadata and
 * Excel export. Files go under the test's own temporary folder, which Dispose deletes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.Client.Helpers;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Reports;
using DavPath = BrasaRio.WebDavClient.Models.DavPath;
using OfficeOpenXml;
using Xunit;

namespace BrasaRio.Client.Tests
{
	/// <summary>011's helpers that run without WPF, each in a job it serves, as the container joins them.</summary>
	public class HelperTests : ClientTestBase
	{
		[Fact]
		public async Task PreferencesComeFromTheCacheUntilSavedAndItsExcludeListFiltersAwaitingFiles()
		{
			var preferences = Get<IPreferencesService>();
			var loaded = await preferences.Load();
			// The second Load returns the same instance, so the preferences come from the cache.
			Assert.Same(loaded, await preferences.Load());

			var changed = await preferences.Load();
			changed.FileExtensionExcludeList = new System.Collections.Generic.List<string> { "~$*.docx", "*.tmp", "draft.pdf", "report" };
			await preferences.Save(changed);
			// The saved list is read back through Load and turned into regular expressions, one
			// per entry.
			var filters = (await preferences.Load()).FileExtensionExcludeList.Select(Get<IRegexFilterHelper>().FilterStringToRegex).ToList();

			bool Excluded(string name) => filters.Any(f => f.IsMatch(name));
			Assert.True(Excluded("~$letter.docx"));
			Assert.True(Excluded("x.tmp"));
			// An entry without a wildcard still matches a longer name, so "draft.pdf" excludes
			// "draft-2.pdf" and "report" excludes "report-1.doc".
			Assert.True(Excluded("draft-2.pdf"));
			Assert.True(Excluded("report-1.doc"));
			// "~$*.docx" needs the leading "~$", so a plain document name stays in.
			Assert.False(Excluded("letter.docx"));
			Assert.False(Excluded("final.pdf"));
		}

		[Fact]
		public void ADownloadedDocumentIsKeptReadOnlyInTheCacheFolderUnderItsServerPath()
		{
			var files = Get<IFileSystemHelper>();
			var document = new ObjectDescriptor { Path = new DavPath("/Contents/Case 7/letter.txt") };
			// The local name is built from the server path; ServerName maps it back, as asserted
			// below.
			var local = files.LocalName(document);
			// With the final argument true the saved copy ends up read-only, as checked below.
			files.SaveFile(local, new MemoryStream(new byte[] { 1, 2, 3 }), true);

			Assert.StartsWith(files.ApplicationDataFolder, local);
			Assert.True(files.CheckFile(local).Exists);
			Assert.True(File.GetAttributes(local).HasFlag(FileAttributes.ReadOnly));
			Assert.Equal("/Contents/Case 7/letter.txt", files.ServerName(local));
			// A write that fails is passed on to the caller.
			Assert.ThrowsAny<Exception>(() => files.SaveFile(Path.GetDirectoryName(local), new MemoryStream(new byte[] { 1 }), false));
		}

		[Fact]
		public async Task ALinkOpensTheSavedConnectionOfItsServer()
		{
			// Save returns the new connection's id, kept in the configuration folder set up for
			// this test.
			var id = await Get<IConnectionsService>().Save(new ConnectionOptions { Name = "office", Host = "docs.example.com", Port = 443, Username = "jane" });
			var links = Get<LinkParserHelper>();

			// A link to the saved connection's host returns its id; the start-up path comes back
			// with %20 decoded to a space.
			Assert.Equal(id, await links.ConnectionFromLink("https://docs.example.com/Contents/Case%207/letter.docx"));
			Assert.Equal("/Contents/Case 7/letter.docx", await links.GetStartUpPath("https://docs.example.com/Contents/Case%207/letter.docx"));
			Assert.Null(await links.ConnectionFromLink("https://elsewhere.example.com/Contents/a.docx"));
		}

		[Fact]
		public void MetadataIsRemovedFromAPdfThatStaysReadOnly()
		{
			var path = Path.Combine(Dir, "sent.pdf");
			// The base class only names Dir, so it is created before saving.
			Directory.CreateDirectory(Dir);
			using (var pdf = new PdfSharp.Pdf.PdfDocument())
			{
				pdf.AddPage();
				pdf.Info.Title = "Settlement";
				pdf.Info.Author = "Jane";
				pdf.Save(path);
			}

			// The metadata is removed from the file at the path itself.
			Get<IMetadataHelper>().RemoveMetadata(path);

			using (var pdf = PdfSharp.Pdf.IO.PdfReader.Open(path, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
			{
				Assert.Equal(1, pdf.PageCount);
				// The page survives while the title and author read back as empty strings.
				Assert.Equal("", pdf.Info.Title);
				Assert.Equal("", pdf.Info.Author);
			}
			Assert.True(File.GetAttributes(path).HasFlag(FileAttributes.ReadOnly));
		}

		[Fact]
		public void AReportIsExportedToExcelWithItsHeadersValuesAndRowColours()
		{
			var result = new ReportResult
			{
				Columns = new System.Collections.Generic.List<ReportColumn>
				{
					new ReportColumn { Name = "name", Type = ReportColumnType.Text },
					new ReportColumn { Name = "_bgcolor", Type = ReportColumnType.Text },
					new ReportColumn { Name = "size", Type = ReportColumnType.Integer }
				},
				Items = new System.Collections.Generic.List<System.Collections.Generic.List<object>>
				{
					new System.Collections.Generic.List<object> { "big.txt", "Red", 10 },
					new System.Collections.Generic.List<object> { "small.txt", "Unlisted", 1 }
				}
			};

			// The export returns the path of the workbook it wrote; the sheet is named after the
			// title.
			var path = Get<IExcelHelper>().ExportToExcel("Big files", result);

			using var package = new ExcelPackage(new FileInfo(path));
			var sheet = package.Workbook.Worksheets["Big files"];
			Assert.Equal("name", sheet.Cells[1, 1].Value);
			Assert.Equal("size", sheet.Cells[1, 2].Value);
			Assert.Equal("big.txt", sheet.Cells[2, 1].Value);
			// Converted to double so the check holds whatever numeric type the cell holds.
			Assert.Equal(10d, Convert.ToDouble(sheet.Cells[2, 2].Value));
			// The row whose colour is "Red" gets this ARGB fill.
			Assert.Equal("FFFC0107", sheet.Row(2).Style.Fill.BackgroundColor.Rgb);
			Assert.Equal("small.txt", sheet.Cells[3, 1].Value);
			// A colour name that is not known leaves the row unfilled.
			Assert.Equal(OfficeOpenXml.Style.ExcelFillStyle.None, sheet.Row(3).Style.Fill.PatternType);
		}
	}
}

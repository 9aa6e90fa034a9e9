/*
 * Checks the reports service end to end: a report definition with one parameter and a broken one
 * are synced, listed by name, loaded and run. The first query selects names and sizes of files
 * under /Contents with size at least @{min}; with min 5 only big.txt (10 bytes) matches, not
 * small.txt (1 byte).
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models.Reports;
using BrasaRio.Services.Models.Tags;
using Xunit;

namespace BrasaRio.Services.Tests
{
	public class ReportTests : ServiceTestBase
	{
		[Fact]
		public async Task ReportIsListedLoadedAndRunWithItsParameters()
		{
			Seed("/Contents/big.txt", "0123456789");
			Seed("/Contents/small.txt", "0");
			Seed("/BrasaRioConfig/Reports/Big files.dmReport.xml", "<dmReport><description>Files at least this big</description>"
				+ "<sql autorun=\"no\">SELECT name, size FROM documents WHERE size >= @{min} AND path LIKE '/Contents/%' ORDER BY name</sql>"
				+ "<parameters><parameter id=\"min\" prompt=\"Smallest size\" default=\"5\"/></parameters></dmReport>");
			Seed("/BrasaRioConfig/Reports/Broken.dmReport.xml", "<dmReport><sql>SELECT nothing FROM nowhere</sql></dmReport>");
			await Connect();
			var reports = Get<IReportsService>();
			// Reports are listed only after both definition files have synced locally.
			await WaitFor(() => Synced("/BrasaRioConfig/Reports/Big files.dmReport.xml") && Synced("/BrasaRioConfig/Reports/Broken.dmReport.xml"));
			// Names come without the .dmReport.xml suffix.
			Assert.Equal(new[] { "Big files", "Broken" }, (await reports.List()).Select(r => r.Name));
			var report = await reports.Load("/BrasaRioConfig/Reports/Big files.dmReport.xml");
			Assert.Equal("Files at least this big", report.Description);
			Assert.Equal("min", Assert.Single(report.Parameters).Id);
			// The value passed for min equals the definition's default of 5.
			var result = await reports.Run("Big files", new List<ReportParameterValue> { new ReportParameterValue { Id = "min", Type = TagType.Integer, Value = 5 } });
			Assert.Equal(new[] { "name", "size" }, result.Columns.Select(c => c.Name));
			Assert.Equal(ReportColumnType.Integer, result.Columns[1].Type);
			var row = Assert.Single(result.Items);
			Assert.Equal("big.txt", row[0]);
			Assert.Equal(10, row[1]);
			// A failing query comes back as an error message in the result, not as an exception.
			Assert.NotEmpty((await reports.Run("Broken", new List<ReportParameterValue>())).SqlErrorMessage);
		}
	}
}

/*
 * Exports a named ReportResult to Excel and returns a string.
 */
using BrasaRio.Services.Models.Reports;

namespace BrasaRio.Services.Abstracts
{
    public interface IExcelHelper
    {
        string ExportToExcel(string reportName, ReportResult result);
    }
}

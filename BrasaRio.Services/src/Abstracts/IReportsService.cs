/*
 * Lists reports, loads one by path, and runs one by name with parameter values, returning a
 * ReportResult.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using BrasaRio.Services.Models.Reports;

namespace BrasaRio.Services.Abstracts
{
    public interface IReportsService
    {
        Task<List<ReportListItem>> List();

        Task<Report> Load(string path);

        Task<ReportResult> Run(string reportName, List<ReportParameterValue> parameters);
    }
}

using System.Collections.Generic;
using BrasaRio.WebDavClient.Models.ErrorCodes;

namespace BrasaRio.WebDavClient.Models
{
    /// <summary>
    /// Each row of FoundItems holds one string per column, in column order.
    /// </summary>
    public class RunReportResult : Result<RunReportErrorCode>
    {
        public List<ReportColumn> Columns { get; set; }
        public List<List<string>> FoundItems { get; set; }
        public string Message { get; set; }
    }
}

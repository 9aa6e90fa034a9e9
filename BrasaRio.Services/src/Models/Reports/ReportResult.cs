/*
 * Tabular report output: column metadata, rows as lists of objects, and an SQL error message.
 */
using System.Collections.Generic;

namespace BrasaRio.Services.Models.Reports
{
    public class ReportResult
    {
        public List<ReportColumn> Columns { get; set; }

        public List<List<object>> Items { get; set; }

        public string SqlErrorMessage { get; set; }
    }
}

/*
 * Child report reached from a parent: its name, header, link text and parameter bindings.
 */
using System.Collections.Generic;

namespace BrasaRio.Services.Models.Reports
{
    public class NestedReport
    {
        public string ReportName { get; set; }

        public string Header { get; set; }

        public string LinkText { get; set; }

        public List<NestedReportParameter> Parameters { get; set; }
    }
}

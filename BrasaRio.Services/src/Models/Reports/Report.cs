/*
 * Report definition: path, description, autorun flag, input parameters and at most one nested
 * child report.
 */
using System.Collections.Generic;

namespace BrasaRio.Services.Models.Reports
{
    public class Report
    {
        public string Path { get; set; }

        public string Description { get; set; }

        public bool Autorun { get; set; }

        public List<ReportParameter> Parameters { get; set; }

        public NestedReport ChildReport { get; set; }
    }
}

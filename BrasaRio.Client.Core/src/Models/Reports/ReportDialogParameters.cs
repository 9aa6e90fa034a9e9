using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Reports;
using System.Collections.Generic;

namespace BrasaRio.Client.Core.Models.Reports
{
    /// <summary>
    /// Parameters used to initialize ReportDialogViewModel
    /// </summary>
    public class ReportDialogParameters
    {
        /// <summary>
        /// Report whose parameters will be edited in ReportDialog
        /// </summary>
        public ReportListItem Report { get; set; }

        /// <summary>
        /// Value that will be form argument to sql request
        /// </summary>
        public NamedObjectDescriptor SelectedObject { get; set; }

        /// <summary>
        /// Current values of report parameters.
        /// </summary>
        public List<ReportParameterValue> ParameterValues { get; set; }
    }
}

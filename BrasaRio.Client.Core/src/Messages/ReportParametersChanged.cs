using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models.Reports;
using System.Collections.Generic;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Message containing the new set of report parameters
    /// </summary>
    public class ReportParametersChanged : IMessage
    {
        /// <summary>
        /// The report parameters
        /// </summary>
        public List<ReportParameterValue> Parameters { get; set; }
    }
}

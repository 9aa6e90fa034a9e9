using System.Collections.Generic;

namespace BrasaRio.Client.Core.Models.Reports
{
    /// <summary>
    /// Report grid row configuration
    /// </summary>
    public class ReportRow
    {
        /// <summary>
        /// Row foreground color
        /// </summary>
        public string ForegroundColor { get; set; }

        /// <summary>
        /// Row background color
        /// </summary>
        public string BackgroundColor { get; set; }

        /// <summary>
        /// Row values
        /// </summary>
        public List<object> Values { get; set; }
    }
}

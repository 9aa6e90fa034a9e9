namespace BrasaRio.Client.Core.Models.Reports
{
    /// <summary>
    /// Report grid column configuration
    /// </summary>
    public class ReportGridColumn
    {
        /// <summary>
        /// Name of the column
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Type of column
        /// </summary>
        public ReportGridColumnType Type { get; set; }
    }
}

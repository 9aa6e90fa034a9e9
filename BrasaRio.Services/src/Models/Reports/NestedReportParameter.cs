/*
 * Binds a child report parameter Id to a source given by SourceType and SourceId.
 */
namespace BrasaRio.Services.Models.Reports
{
    public class NestedReportParameter
    {
        public string Id { get; set; }
        public ParameterType SourceType { get; set; }
        public string SourceId { get; set; }
    }
}

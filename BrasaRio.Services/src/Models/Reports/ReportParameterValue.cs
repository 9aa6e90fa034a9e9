/*
 * A supplied parameter value keyed by Id, with its TagType stored beside an untyped Value.
 */
using BrasaRio.Services.Models.Tags;

namespace BrasaRio.Services.Models.Reports
{
    public class ReportParameterValue
    {
        public string Id { get; set; }

        public TagType Type { get; set; }

        public object Value { get; set; }
    }
}

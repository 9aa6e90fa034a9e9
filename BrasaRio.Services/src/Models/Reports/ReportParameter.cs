/*
 * Input parameter description: display name, Id, editability, default value, placeholder, TagType
 * and optional picklist values. DefaultValue is an untyped object, so its runtime type depends on
 * whoever fills it.
 */
using System.Collections.Generic;
using BrasaRio.Services.Models.Tags;

namespace BrasaRio.Services.Models.Reports
{
    public class ReportParameter
    {
        public string Name { get; set; }

        public string Id { get; set; }

        public bool IsEditable { get; set; }

        public object DefaultValue { get; set; }

        public string Placeholder { get; set; }

        public TagType Type { get; set; }

        public List<PickListValue> PossibleValues { get; set; }
    }
}

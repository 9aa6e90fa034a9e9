using BrasaRio.Services.Models.Tags;
using System.Collections.Generic;

namespace BrasaRio.Client.Core.Models.Reports
{
    /// <summary>
    /// Report parameter that could be set before report can be run
    /// </summary>
    public class ReportParameter
    {
        /// <summary>
        /// Report parameter Id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Report parameter human readable name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Indicates if the parameter value can be modified
        /// </summary>
        public bool IsEditable { get; set; }

        /// <summary>
        /// Point paceholder - text to display in absence of value or it will be empty
        /// </summary>
        public string Placeholder { get; set; }

        /// <summary>
        /// Report parameter type
        /// </summary>
        public TagType Type { get; set; }

        /// <summary>
        /// Parameter value that it might be
        /// </summary>
        public List<PickListValue> PossibleValues { get; set; }

        /// <summary>
        /// Value of the parameter
        /// </summary>
        public object Value { get; set; }
    }
}

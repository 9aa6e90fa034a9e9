/*
 * Tag permission flags stored as nullable booleans, so that "not set" stays distinct from false.
 * TagBase turns these nulls into effective defaults.
 */
using Newtonsoft.Json;

namespace BrasaRio.Services.Models.Administration.Tags
{
    internal class Restrictions
    {
        public bool? IsEditable { get; set; }
        public bool? IsQueryable { get; set; }
        public bool? IsViewable { get; set; }
        public bool? CanUseAsColumn { get; set; }
        public bool? CanUseForFolder { get; set; }
        public bool MultipleOccurrenceAllowed { get; set; }
        /// <summary>
        /// True when any of the five nullable flags is unset. MultipleOccurrenceAllowed is a plain
        /// bool and never counts.
        /// </summary>
        public bool HasNullRestrictions => !IsViewable.HasValue
                                           || !IsEditable.HasValue
                                           || !IsQueryable.HasValue
                                           || !CanUseAsColumn.HasValue
                                           || !CanUseForFolder.HasValue;
    }
}

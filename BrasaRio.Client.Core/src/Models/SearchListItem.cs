/*
 * A named search entry with a value string, a scope descriptor and a predefined search type.
 */
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Core.Models
{
    public class SearchListItem
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public ObjectDescriptor Scope { get; set; }
        public PredefinedSearchType Type { get; set; }
    }
}

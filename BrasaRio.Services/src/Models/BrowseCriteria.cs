/*
 * Browse request for the object at the inherited path, listing the given tag columns.
 */
namespace BrasaRio.Services.Models
{
    using System.Collections.Generic;
    using Abstracts.Tags;

    /// <summary>
    /// Criteria for list items
    /// </summary>
    public class BrowseCriteria : ObjectDescriptor
    {
        public List<ITagDescriptor> Columns { get; set; }
        public bool IgnorePreference { get; set; }
    }
}

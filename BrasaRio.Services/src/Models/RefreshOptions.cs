/*
 * Pairs a list of objects with the tag descriptor columns to refresh for them.
 */
namespace BrasaRio.Services.Models
{
    using System.Collections.Generic;
    using Abstracts.Tags;

    public class RefreshOptions
    {
        public List<ObjectDescriptor> Objects { get; set; }
        public List<ITagDescriptor> Columns { get; set; }
    }
}

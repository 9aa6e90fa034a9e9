/*
 * Base for search conditions tied to a tag, given by a descriptor and a PropertyName string.
 * Subclasses add the value to compare.
 */
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Models.Administration.Tags;
using Newtonsoft.Json;

namespace BrasaRio.Services.Models.Search
{
    public abstract class TagSearchCondition : ISearchCondition 
    {
        public ITagDescriptor Tag { get; set; }

        public string PropertyName { get; set; }
    }
}

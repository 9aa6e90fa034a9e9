/*
 * Pairs a tag with the search condition applied to it.
 */
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Models.Search;

namespace BrasaRio.Client.Core.Models
{
    public class TagSearchConditionView
    {
        public ITag Tag { get; set; }
        public TagSearchCondition Condition { get; set; }
    }
}

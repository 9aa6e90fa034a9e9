/*
 * A tag condition that matches one picklist value, given as a string Value.
 */
namespace BrasaRio.Pipeline.HostViews.Models.Search
{
    public class PicklistSearchCondition : TagSearchCondition
    {
        public string Value { get; set; }
    }
}

/*
 * Tag condition that matches a single picklist value held as text.
 */
namespace BrasaRio.Pipeline.AddInViews.Models.Search
{
    public class PicklistSearchCondition : TagSearchCondition
    {
        public string Value { get; set; }
    }
}

/*
 * Tag condition that matches a user value given as text.
 */
namespace BrasaRio.Pipeline.AddInViews.Models.Search
{
    public class UserSearchCondition : TagSearchCondition
    {
        public string Value { get; set; }
    }
}

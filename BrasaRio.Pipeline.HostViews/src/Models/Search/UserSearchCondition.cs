/*
 * A tag condition whose Value is a user name string.
 */
namespace BrasaRio.Pipeline.HostViews.Models.Search
{
    public class UserSearchCondition : TagSearchCondition
    {
        public string Value { get; set; }
    }
}

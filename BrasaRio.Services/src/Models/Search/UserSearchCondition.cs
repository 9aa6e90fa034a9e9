/*
 * Tag search condition that carries a single user value string.
 */
namespace BrasaRio.Services.Models.Search
{
    public class UserSearchCondition : TagSearchCondition
    {
        public string Value { get; set; }
    }
}

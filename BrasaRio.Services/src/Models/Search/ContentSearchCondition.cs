/*
 * Tag search condition comparing text Value using a ContentSearchOperator.
 */
namespace BrasaRio.Services.Models.Search
{
    public class ContentSearchCondition : TagSearchCondition
    {
        public ContentSearchOperator Operator { get; set; }

        public string Value { get; set; }
    }
}

/*
 * A search condition: a property, a comparison operator and an untyped value.
 */
namespace BrasaRio.WebDavClient.Models.Search
{
    public class SearchCondition
    {
        public PropertyToFind Property { get; set; }
        public SearchOperator Operator { get; set; }
        public object Value { get; set; }
    }
}

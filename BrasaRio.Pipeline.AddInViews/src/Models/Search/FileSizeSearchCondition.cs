/*
 * Tag condition on file size: a whole number in the chosen unit, compared with an operator.
 */
namespace BrasaRio.Pipeline.AddInViews.Models.Search
{
    public class FileSizeSearchCondition : TagSearchCondition
    {
        public int Value { get; set; }
        public FileSizeSearchOperator Operator { get; set; }
        public FileSizeUnit Unit { get; set; }
    }
}

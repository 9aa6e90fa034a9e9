/*
 * Value is read in the chosen Unit; for example, Value 5 with Unit MB.
 */
namespace BrasaRio.Pipeline.HostViews.Models.Search
{
    public class FileSizeSearchCondition : TagSearchCondition
    {
        public int Value { get; set; }

        public FileSizeSearchOperator Operator { get; set; }

        public FileSizeUnit Unit { get; set; }
    }
}

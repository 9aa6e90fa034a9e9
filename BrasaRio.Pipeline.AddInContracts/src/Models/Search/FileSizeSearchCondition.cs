/*
 * Size condition: Value is an int counted in Unit and compared by a FileSizeSearchOperator.
 */
using System;

namespace BrasaRio.Pipeline.AddInContracts.Models.Search
{
    [Serializable]
    public class FileSizeSearchCondition : TagSearchCondition
    {
        public int Value { get; set; }

        public FileSizeSearchOperator Operator { get; set; }

        public FileSizeUnit Unit { get; set; }
    }
}

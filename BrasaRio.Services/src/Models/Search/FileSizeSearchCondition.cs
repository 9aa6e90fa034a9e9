namespace BrasaRio.Services.Models.Search
{
    /// <summary>
    /// The file size search condition model.
    /// </summary>
    public class FileSizeSearchCondition : TagSearchCondition
    {
        /// <summary>
        /// Gets or sets the file size value to compare.
        /// Actual file size is compared with <see cref="Value"/> multiplied by <see cref="Unit"/>.
        /// </summary>
        public int Value { get; set; }

        /// <summary>
        /// Gets or sets the search operator.
        /// </summary>
        public FileSizeSearchOperator Operator { get; set; }

        /// <summary>
        /// Gets or sets the file size search unit.
        /// <seealso cref="Value"/>
        /// </summary>
        public FileSizeUnit Unit { get; set; }
    }
}

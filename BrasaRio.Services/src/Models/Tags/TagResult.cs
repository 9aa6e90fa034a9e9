namespace BrasaRio.Services.Models.Tags
{
    /// <summary>
    /// Tag model
    /// </summary>
    public class TagResult
    {
        /// <summary>
        /// Gets or sets a value indicating whether operation is success
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether file is not accessible
        /// </summary>
        public bool FileNotAccessible { get; set; }
    }
}

namespace BrasaRio.Services.Models
{
    /// <summary>
    /// Paths before and after move or rename.
    /// </summary>
    public class MonitoredPath
    {
        /// <summary>
        /// Gets or sets the old path.
        /// </summary>
        public string OldPath { get; set; }

        /// <summary>
        /// Gets or sets the new path.
        /// </summary>
        public string NewPath { get; set; }
    }
}

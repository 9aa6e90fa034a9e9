/*
 * Result of Bundle: success, cancellation or an error message, and whether OutputPath is one file
 * or a folder.
 */
namespace BrasaRio.Plugin.BundleExport
{
    public class BundleSummary
    {
        public bool Success { get; set; }
        public bool SingleFile { get; set; }
        public string OutputPath { get; set; }
        public string ErrorMessage { get; set; }
        public bool Cancelled { get; set; }
    }
}

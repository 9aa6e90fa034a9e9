/*
 * Internal pair of a file name and whether the comparison found it equal.
 */
namespace BrasaRio.Services.Models
{
    internal class FileCompareTaskResult
    {
        public string FileName { get; set; }
        public bool IsEqual { get; set; }
    }
}

/*
 * A progress snapshot: an integer total, a fractional current position, a message, a completion
 * flag, and total and current file sizes as longs.
 */
namespace BrasaRio.Client.Core.Models
{
    public class OperationProgressItem
    {
        public int Total { get; set; }

        public double Current { get; set; }

        public string Message { get; set; }

        public bool Completed { get; set; }

        public long TotalFileSize { get; set; }

        public long CurrentFileSize { get; set; }
    }
}

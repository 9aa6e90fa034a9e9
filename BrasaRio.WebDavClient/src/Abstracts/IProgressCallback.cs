/*
 * Receives transferred byte counts during a transfer and may supply a cancellation token; null
 * means none.
 */
using System.Threading;

namespace BrasaRio.WebDavClient.Abstracts
{
    public interface IProgressCallback
    {
        CancellationToken? CancellationToken { get; }
        void UpdateProgress(long transferredBytes);
    }
}

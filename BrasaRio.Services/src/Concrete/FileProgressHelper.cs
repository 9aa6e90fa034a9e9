/*
 * Adapts a BrasaRio progress object to the WebDavClient progress callback, forwarding transferred
 * byte counts to its Step method and passing through its cancellation token.
 */
using System.Threading;

namespace BrasaRio.Services.Concrete;

public class FileProgressHelper: WebDavClient.Abstracts.IProgressCallback
{
    private readonly Abstracts.IProgress progress;
    private readonly long current;

    public FileProgressHelper(Abstracts.IProgress progress, long current = 0)
    {
        this.progress = progress;
        this.current = current;
    }

    #nullable enable
    /// <summary>
    /// Yields null when the helper was built with a null progress object.
    /// </summary>
    public CancellationToken? CancellationToken => progress?.CancellationToken;

    public void UpdateProgress(long transferredBytes)
    {
        progress?.Step(transferredBytes, null);
    }
    # nullable restore
}

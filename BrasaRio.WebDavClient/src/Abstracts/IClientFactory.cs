/*
 * Creates an IClient, an internal abstraction, from the given connection options.
 */
using BrasaRio.WebDavClient.Abstracts.Internal;

namespace BrasaRio.WebDavClient.Abstracts
{
    public interface IClientFactory
    {
        IClient Create(IConnectionOptions options);
    }
}

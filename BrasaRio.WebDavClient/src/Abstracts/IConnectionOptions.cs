/*
 * Settings a connection is built from: authentication type, host, port, secure-connection flag and
 * tracing switch.
 */
using BrasaRio.WebDavClient.Models;

namespace BrasaRio.WebDavClient.Abstracts
{
    public interface IConnectionOptions
    {
        ConnectionType Type { get; }
        bool UseSecureConnection { get; }
        int Port { get; }
        string Host { get; }
        bool EnableTracing { get; }
    }
}

/*
 * Disposable connection contract: sends prepared requests and exposes the current nonce, the
 * tracing flag and the Serilog logger; whoever holds it must dispose it.
 */
using BrasaRio.WebDavClient.Models.Internal;
using Serilog;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace BrasaRio.WebDavClient.Abstracts.Internal
{
    internal interface IConnection : IDisposable
    {
        string Nonce { get; }
        bool EnableTracing { get; }
        ILogger Logger { get; }

        Task<HttpResponseMessage> Send(SendParameters parameters);
    }
}

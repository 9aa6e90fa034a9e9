using System.Net.Http;
using System.Threading;
using BrasaRio.WebDavClient.Abstracts;

namespace BrasaRio.WebDavClient.Models.Internal
{
    /// <summary>
    /// One request for IConnection.Send. Path is sent as given, so callers encode it first.
    /// </summary>
    internal class SendParameters
    {
        public HttpMethod Method { get; set; }
        public DavPath Path { get; set; }
        public RequestParameters RequestParameters { get; set; }
        public IProgressCallback ProgressCallback { get; set; }
        public CancellationToken? CancellationToken { get; set; }
    }
}

using System.Collections.Generic;

namespace BrasaRio.WebDavClient.Models.Internal
{
    /// <summary>
    /// Headers, query and body of a request. Content is a string or a StreamContent.
    /// </summary>
    internal class RequestParameters
    {
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();
        public string Query { get; set; }
        public object Content { get; set; }
        public string ContentType { get; set; }
        public bool HeadersFirst { get; set; }
    }
}

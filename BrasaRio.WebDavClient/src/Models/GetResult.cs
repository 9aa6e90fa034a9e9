using System.IO;
using BrasaRio.WebDavClient.Models.ErrorCodes;

namespace BrasaRio.WebDavClient.Models
{
    /// <summary>
    /// Body belongs to the caller, who disposes it.
    /// </summary>
    public class GetResult : Result<GetErrorCode>
    {
        public Stream Body { get; set; }
    }
}

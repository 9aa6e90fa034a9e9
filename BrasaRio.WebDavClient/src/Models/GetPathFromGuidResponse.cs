/*
 * Adds the Path found for a GUID to the usual outcome.
 */
using BrasaRio.WebDavClient.Models.ErrorCodes;

namespace BrasaRio.WebDavClient.Models
{
    public class GetPathFromGuidResponse : Result<GetPathFromGuidError>
    {
        public string Path { get; set; }
    }
}

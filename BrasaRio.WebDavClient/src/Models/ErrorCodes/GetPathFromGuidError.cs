/*
 * Two failure kinds for resolving a path from a GUID. NotFound is 0.
 */
namespace BrasaRio.WebDavClient.Models.ErrorCodes
{
    public enum GetPathFromGuidError
    {
        NotFound,
        Error
    }
}

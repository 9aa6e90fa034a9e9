/*
 * Two failure kinds for a property find. NotFound is 0 and Error is 1.
 */
namespace BrasaRio.WebDavClient.Models.ErrorCodes
{
    public enum PropertyFindErrorCode
    {
        NotFound,
        Error
    }
}

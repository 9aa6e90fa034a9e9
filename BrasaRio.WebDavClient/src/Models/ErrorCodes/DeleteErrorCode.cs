/*
 * Two delete failure kinds. NotFound is 0 and Error is 1.
 */
namespace BrasaRio.WebDavClient.Models.ErrorCodes
{
    public enum DeleteErrorCode
    {
        NotFound,
        Error
    }
}

/*
 * Two put failure kinds. UpdateChecksumFailed is 0 and Error is 1.
 */
namespace BrasaRio.WebDavClient.Models.ErrorCodes
{
    public enum PutErrorCode
    {
        UpdateChecksumFailed,
        Error
    }
}

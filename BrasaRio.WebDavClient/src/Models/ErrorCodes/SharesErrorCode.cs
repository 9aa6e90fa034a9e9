/*
 * Three share failure kinds, numbered MethodNotAllowed 0 through Error 2 in order.
 */
namespace BrasaRio.WebDavClient.Models.ErrorCodes
{
    public enum SharesErrorCode
    {
        MethodNotAllowed,
        NotFound,
        Error
    }
}

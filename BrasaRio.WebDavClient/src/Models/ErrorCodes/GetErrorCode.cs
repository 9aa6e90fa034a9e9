/*
 * Three failure kinds for a get, numbered NotFound 0 through Error 2.
 */
namespace BrasaRio.WebDavClient.Models.ErrorCodes
{
    public enum GetErrorCode
    {
        NotFound,
        Forbidden,
        Error
    }
}

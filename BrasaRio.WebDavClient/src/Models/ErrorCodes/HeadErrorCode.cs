/*
 * Three failure kinds for a head request. Unauthorized is 0, the default.
 */
namespace BrasaRio.WebDavClient.Models.ErrorCodes
{
    public enum HeadErrorCode
    {
        Unauthorized,
        NotFound,
        Error
    }
}

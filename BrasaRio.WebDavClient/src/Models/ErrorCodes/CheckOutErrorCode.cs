/*
 * Three check-out failure kinds, numbered NotFound 0 through Error 2 in declared order.
 */
namespace BrasaRio.WebDavClient.Models.ErrorCodes
{
    public enum CheckOutErrorCode
    {
        NotFound,
        RepeatedActionAttempt,
        Error
    }
}

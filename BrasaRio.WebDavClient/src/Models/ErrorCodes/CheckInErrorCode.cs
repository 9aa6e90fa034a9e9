/*
 * Four check-in failure kinds. NotFound is 0, so it is the default value.
 */
namespace BrasaRio.WebDavClient.Models.ErrorCodes
{
    public enum CheckInErrorCode
    {
        NotFound,
        Forbidden,
        RepeatedActionAttempt,
        Error
    }
}

/*
 * One failure kind, Error, for subscription calls, with value 0.
 */
namespace BrasaRio.WebDavClient.Models.ErrorCodes
{
    public enum SubscriptionsErrorCode
    {
        Error
    }
}

/*
 * Two user and group failure kinds. ResponseIsNotOk is 0, the default.
 */
namespace BrasaRio.WebDavClient.Models.ErrorCodes
{
    public enum UsersAndGroupsErrorCode
    {
        ResponseIsNotOk,
        Error
    }
}

/*
 * Two failure kinds for permission calls. ResponseIsNotOk is 0, the default.
 */
namespace BrasaRio.WebDavClient.Models.ErrorCodes
{
    public enum PermissionsErrorCode
    {
        ResponseIsNotOk,
        Error
    }
}

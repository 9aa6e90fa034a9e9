/*
 * Two failure kinds for reading email settings. Error is 0, so it is the default.
 */
namespace BrasaRio.WebDavClient.Models.Administration.Email
{
    public enum GetEmailConfigurationErrorCode
    {
        Error,
        ParserError
    }
}

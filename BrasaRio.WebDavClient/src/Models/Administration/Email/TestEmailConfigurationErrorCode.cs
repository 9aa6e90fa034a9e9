/*
 * Three failure kinds for testing email settings, numbered Error 0 through OperationError 2.
 */
namespace BrasaRio.WebDavClient.Models.Administration.Email
{
    public enum TestEmailConfigurationErrorCode
    {
        Error,
        ParserError,
        OperationError
    }
}

/*
 * Three failure kinds for setting the license, numbered Error 0 through OperationError 2.
 */
namespace BrasaRio.WebDavClient.Models.Administration.License
{
    public enum SetLicenseErrorCode
    {
        Error,
        ParserError,
        OperationError
    }
}

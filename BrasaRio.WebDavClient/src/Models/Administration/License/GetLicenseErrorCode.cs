/*
 * Two failure kinds for reading the license. Error is 0 and ParserError is 1.
 */
namespace BrasaRio.WebDavClient.Models.Administration.License
{
    public enum GetLicenseErrorCode
    {
        Error,
        ParserError
    }
}

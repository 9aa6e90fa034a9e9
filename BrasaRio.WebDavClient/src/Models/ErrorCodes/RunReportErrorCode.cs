/*
 * Four report failure kinds, numbered BadRequest 0 through Error 3 in declared order.
 */
namespace BrasaRio.WebDavClient.Models.ErrorCodes
{
    public enum RunReportErrorCode
    {
        BadRequest,
        WrongResponseXmlFormat,
        SqlError,
        Error
    }
}

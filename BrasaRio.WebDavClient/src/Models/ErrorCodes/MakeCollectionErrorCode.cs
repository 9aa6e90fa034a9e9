/*
 * Two failure kinds for making a collection. MethodNotAllowed is 0, the default.
 */
namespace BrasaRio.WebDavClient.Models.ErrorCodes
{
    public enum MakeCollectionErrorCode
    {
        MethodNotAllowed,
        Error
    }
}

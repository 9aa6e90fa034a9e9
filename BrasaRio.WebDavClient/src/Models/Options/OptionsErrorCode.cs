/*
 * One failure kind, Error, for options calls, with value 0.
 */
namespace BrasaRio.WebDavClient.Models.Options
{
    public enum OptionsErrorCode
    {
        Error
    }
}

/*
 * One failure kind, Error, for saving email settings, with value 0.
 */
namespace BrasaRio.WebDavClient.Models.Administration.Email
{
    public enum SetEmailConfigurationErrorCode
    {
        Error
    }
}

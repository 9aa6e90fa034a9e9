/*
 * Three encryption choices numbered 0 to 2, so an unset value reads as None.
 */
namespace BrasaRio.WebDavClient.Models.Administration.Email
{
    public enum EncryptionType
    {
        None,
        Default,
        Ssl
    }
}

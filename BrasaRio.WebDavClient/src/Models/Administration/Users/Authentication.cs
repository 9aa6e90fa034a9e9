/*
 * Values start at 1, so a default 0 matches no member. Either is 3, which equals 1|2.
 */
namespace BrasaRio.WebDavClient.Models.Administration.Users
{
    public enum Authentication
    {
        ExternalOnly = 1,
        NameAndPasswordOnly = 2,
        Either = 3
    }
}

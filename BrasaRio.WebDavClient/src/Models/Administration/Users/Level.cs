/*
 * Two access levels. Full is 0, so an unset value reads as Full.
 */
namespace BrasaRio.WebDavClient.Models.Administration.Users
{
    public enum Level
    {
        Full,
        Web
    }
}

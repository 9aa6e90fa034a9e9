/*
 * Permission bits that can be combined. NoAccess is 0, and Read|Write gives 3.
 */
namespace BrasaRio.WebDavClient.Models
{
    [System.Flags]
    public enum Permissions
    {
        NoAccess = 0,
        Read = 1,
        Write = 2,
        Delete = 4,
        Administer = 8,
        Inherited = 16
    }
}

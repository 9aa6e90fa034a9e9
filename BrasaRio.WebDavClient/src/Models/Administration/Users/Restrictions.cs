/*
 * Four restriction levels in rising order, numbered None 0 through High 3.
 */
namespace BrasaRio.WebDavClient.Models.Administration.Users
{
    public enum Restrictions
    {
        None,
        Low,
        Medium,
        High
    }
}

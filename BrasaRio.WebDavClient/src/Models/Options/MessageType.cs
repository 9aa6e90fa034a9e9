/*
 * Three message severities in rising order, numbered General 0 through Critical 2.
 */
namespace BrasaRio.WebDavClient.Models.Options
{
    public enum MessageType
    {
        General,
        Warning,
        Critical
    }
}

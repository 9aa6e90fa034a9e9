/*
 * Column value kinds, numbered 0 to 4 explicitly so int casts stay stable.
 */
namespace BrasaRio.WebDavClient.Models
{
    public enum ColumnType
    {
        Text = 0,
        DateTime = 1,
        Integer = 2,
        Float = 3,
        Boolean = 4
    }
}

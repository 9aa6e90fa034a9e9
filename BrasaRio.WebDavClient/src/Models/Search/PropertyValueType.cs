/*
 * Six value types for search properties, numbered String 0 through UserName 5.
 */
namespace BrasaRio.WebDavClient.Models.Search
{
    public enum PropertyValueType
    {
        String,
        Boolean,
        Integer,
        DateTime,
        Float,
        UserName
    }
}

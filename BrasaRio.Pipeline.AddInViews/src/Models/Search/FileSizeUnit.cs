/*
 * Units in which a file size condition's value is expressed.
 */
namespace BrasaRio.Pipeline.AddInViews.Models.Search
{
    public enum FileSizeUnit
    {
        Bytes,
        KB,
        MB,
        GB
    }
}

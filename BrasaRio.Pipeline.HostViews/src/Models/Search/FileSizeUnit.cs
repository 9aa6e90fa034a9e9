/*
 * The unit in which a FileSizeSearchCondition's integer Value is expressed.
 */
namespace BrasaRio.Pipeline.HostViews.Models.Search
{
    public enum FileSizeUnit
    {
        Bytes,
        KB,
        MB,
        GB
    }
}

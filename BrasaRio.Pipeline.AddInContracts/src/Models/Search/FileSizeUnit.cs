/*
 * Unit in which FileSizeSearchCondition.Value is expressed, from Bytes up to GB.
 */
namespace BrasaRio.Pipeline.AddInContracts.Models.Search
{
    public enum FileSizeUnit
    {
        Bytes,

        KB,

        MB,

        GB
    }
}

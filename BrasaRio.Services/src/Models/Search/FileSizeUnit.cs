namespace BrasaRio.Services.Models.Search
{
    public enum FileSizeUnit
    {
        Bytes,

        KB,

        MB,

        GB
    }
}

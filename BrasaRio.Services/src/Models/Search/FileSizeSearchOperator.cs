namespace BrasaRio.Services.Models.Search
{
    public enum FileSizeSearchOperator
    {
        GreaterOrEquals,

        Less
    }
}

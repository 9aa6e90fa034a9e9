namespace BrasaRio.Services.Models.Search
{
    public enum IntegerSearchOperator
    {
        Equals,

        GreaterOrEquals,

        LessOrEquals
    }
}

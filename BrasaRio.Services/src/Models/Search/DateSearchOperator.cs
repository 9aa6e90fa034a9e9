namespace BrasaRio.Services.Models.Search
{
    public enum DateSearchOperator
    {
        Exactly,

        Before,

        After,

        ThisWeek,

        LastWeek,

        ThisMonth,

        LastMonth
    }
}

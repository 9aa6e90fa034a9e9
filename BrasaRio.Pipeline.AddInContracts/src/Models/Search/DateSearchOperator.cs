/*
 * Operators a DateSearchCondition holds to compare its tag or property with a date.
 */
namespace BrasaRio.Pipeline.AddInContracts.Models.Search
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

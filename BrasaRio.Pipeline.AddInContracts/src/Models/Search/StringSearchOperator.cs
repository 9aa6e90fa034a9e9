/*
 * How a StringSearchCondition matches its Value: contains, begins, ends, or is.
 */
namespace BrasaRio.Pipeline.AddInContracts.Models.Search
{
    public enum StringSearchOperator
    {
        Contains,

        Begins,

        Ends,

        Is
    }
}

/*
 * The text matching modes that StringSearchCondition applies to its Value.
 */
namespace BrasaRio.Pipeline.HostViews.Models.Search
{
    public enum StringSearchOperator
    {
        Contains,
        Begins,
        Ends,
        Is
    }
}

/*
 * Text comparisons: contains, begins with, ends with, or is.
 */
namespace BrasaRio.Pipeline.AddInViews.Models.Search
{
    public enum StringSearchOperator
    {
        Contains,
        Begins,
        Ends,
        Is
    }
}

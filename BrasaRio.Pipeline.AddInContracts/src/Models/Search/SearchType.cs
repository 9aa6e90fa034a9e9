/*
 * Search mode with two values, All and Any, numbered 0 and 1 by default.
 */
namespace BrasaRio.Pipeline.AddInContracts.Models.Search
{
    public enum SearchType
    {
        All,

        Any
    }
}

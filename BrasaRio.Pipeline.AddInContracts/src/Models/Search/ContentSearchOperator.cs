/*
 * Word-matching modes that a ContentSearchCondition applies when comparing its string Value.
 */
namespace BrasaRio.Pipeline.AddInContracts.Models.Search
{
    public enum ContentSearchOperator
    {
        AnyWord, 

        AllWords, 

        Phrase, 

        Advanced, 

        QuickSearch
    }
}

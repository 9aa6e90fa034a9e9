/*
 * Free-text condition; unlike tag conditions it implements ISearchCondition directly, with no Tag
 * or PropertyName.
 */
using System;

namespace BrasaRio.Pipeline.AddInContracts.Models.Search
{
    [Serializable]
    public class QuickSearchCondition : ISearchCondition
    {
        public string Text { get; set; }
    }
}

/*
 * Abstract base of every typed condition, naming the Tag or PropertyName tested; each subclass
 * adds its own Value.
 */
using System;

namespace BrasaRio.Pipeline.AddInContracts.Models.Search
{
    [Serializable]
    public abstract class TagSearchCondition : ISearchCondition
    {
        public Tag Tag { get; set; }

        public string PropertyName { get; set; }
    }
}

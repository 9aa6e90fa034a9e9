/*
 * Condition matching a tag or property against one user given as a string Value.
 */
using System;

namespace BrasaRio.Pipeline.AddInContracts.Models.Search
{
    [Serializable]
    public class UserSearchCondition : TagSearchCondition
    {
        public string Value { get; set; }
    }
}

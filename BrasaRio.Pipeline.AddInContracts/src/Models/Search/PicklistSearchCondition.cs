/*
 * Picklist condition holding one string Value and no operator of its own.
 */
using System;

namespace BrasaRio.Pipeline.AddInContracts.Models.Search
{
    [Serializable]
    public class PicklistSearchCondition : TagSearchCondition
    {
        public string Value { get; set; }
    }
}

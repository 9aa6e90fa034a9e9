/*
 * Tag search condition that carries a single picklist value string.
 */
using BrasaRio.Services.Models.Administration.Tags;
using Newtonsoft.Json;

namespace BrasaRio.Services.Models.Search
{
    public class PicklistSearchCondition : TagSearchCondition
    {
        public string Value { get; set; }
    }
}
